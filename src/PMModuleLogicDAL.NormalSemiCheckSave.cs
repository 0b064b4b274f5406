/*
 * Saves a review of one semi-finished product, identified by its barcode, inside a transaction
 * that the caller supplies. It branches first on SemiCheckEditType (new check, edit, or edit of a
 * no-pass item) and then on SemiCheckType "0", "1" or "2". Each branch checks the barcode, may
 * invalidate the earlier review, and writes review, scrap, responsibility and defect rows. It then
 * updates the product's row or moves it between TP_PM_InProduction and TP_PM_InProductionTrash.
 * The helpers report business failures as a non-empty string, which is returned at once, and an
 * empty string means success. Nothing here commits or rolls back, so rows written before an early
 * return stay in the caller's transaction.
 */
using System;
using System.Linq;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using System.Data;
using Oracle.DataAccess.Client;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using Brisalin.LANLEVO.PRD.Service.CommonModuleLogic;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    /// <summary>
    /// 生产模块方法
    /// </summary>
    public partial class PMModuleLogicDAL
    {
#region 半成品复查
        /// <summary>
        /// 新增半成品复查
        /// 创建时间：2013-12-06
        /// </summary>
        private static string AddNormalSemiCheck(IDBTransaction oracleTrConn, SemiCheckEntity entity, SUserInfo sUserInfo)
        {
            // The whole body sits in one try block whose catch passes every exception on. Database
            // errors and the empty-barcode exception therefore reach the caller as exceptions,
            // while business-rule failures come back as a returned message instead.
            try
            {
                // The account date is read once, through the same transaction, before any
                // validation. It is then reused as the scrap date, audit date and account date of
                // every scrap record this call writes, so all records from one save carry the same
                // date.
                DateTime dtAccountDate = CommonModuleLogic.CommonModuleLogic.GetAccountDate(oracleTrConn, sUserInfo);//获取帐套日期

                // strResult follows the helpers' convention: empty means carry on, and any text is
                // a message for the user. Every assignment below is followed by a check that
                // returns it, so the method's final return only ever yields an empty result.
                string strResult = string.Empty;//用原字符返回业务逻辑错误信息
                string sDataAuthFilterVal = Guid.NewGuid().ToString();//数据权限生成过滤用的字段
                string sBarCode = entity.BarCode;//半成品条码

                // A null or empty barcode is treated as a caller error and thrown, unlike the
                // business checks below, which return text. By this point the account-date query
                // has already run.
                if (string.IsNullOrEmpty(sBarCode))
                {
                    throw new Exception("传入的条码号为空");
                }
                int iCheckUserID = Convert.ToInt32(entity.SemiCheckUserID);//复查员ID
                string sCheckUserCode = entity.SemiCheckUserCode;//复查员编码                                   

                #region 判断缺陷返修记录是否为空
                // One sequence query string serves all three modes. Every nextval call consumes a
                // sequence value even if the save later aborts with a message, so saved review IDs
                // can have gaps.
                string sSelectSql = "select SEQ_PM_SemiCheck_ID.nextval from dual";//查询主键序列
                // scrapProductId receives the value drawn from SEQ_PM_SemiCheck_ID, that is, the
                // new review ID, not a scrap-record ID; the scrap record's ID is kept in scrapId.
                // It stays empty when no new review row will be written, and whether it is empty
                // decides the defect-list rule below.
                string scrapProductId = "";
                if (entity.SemiCheckEditType == (int)Constant.SemiCheckEditType.NewSemiCheck)
                {
                    // A new check always draws an ID, whatever its SemiCheckType, because every
                    // new-check branch writes a review row.
                    scrapProductId = oracleTrConn.GetSqlResultToStr(sSelectSql, null);
                }
                else if (entity.SemiCheckEditType == (int)Constant.SemiCheckEditType.EditSemiCheck)
                {
                    // For EditSemiCheck, type "0" draws nothing, because that branch writes no
                    // replacement review row. Types "1" and "2" draw a fresh ID. Example: an edit
                    // with type "0" leaves scrapProductId empty, so the defect-list rule below
                    // does not apply to it.
                    if (entity.SemiCheckType != "0")
                        scrapProductId = oracleTrConn.GetSqlResultToStr(sSelectSql, null);
                }
                else if (entity.SemiCheckEditType == (int)Constant.SemiCheckEditType.EditNoPass)
                {
                    // EditNoPass uses the same rule as the plain edit. Type "0" moves the item
                    // back to the live table without creating a new review ID.
                    if (entity.SemiCheckType != "0")
                        scrapProductId = oracleTrConn.GetSqlResultToStr(sSelectSql, null);
                }

                // Whenever an ID was drawn, at least one defect entry is required. Because a new
                // check always draws, a NewSemiCheck of type "0" with a null or empty defect list
                // is also rejected here. That happens before any table is written, but the
                // sequence value already drawn is not reused.
                if (!string.IsNullOrEmpty(scrapProductId))
                {
                    if (entity.SemiCheckDefects == null || entity.SemiCheckDefects.Count == 0)
                    {
                        strResult = "缺陷责任记录不能为空";
                        // The message is returned rather than thrown, so the caller sees a normal
                        // result with text in it.
                        return strResult;
                    }
                }
                #endregion
                // New-check order: validate the barcode, write the review row, create the scrap
                // record for type "2", write the defect row and, for type "2", the responsibility
                // row, and finally update or move the TP_PM_InProduction row. Later steps depend
                // on IDs or rows produced by earlier ones.
                if (entity.SemiCheckEditType == (int)Constant.SemiCheckEditType.NewSemiCheck)//新增复查
                {
                    // CheckBarcodeByNew decides whether this barcode may receive a first review.
                    // Any message it returns stops the save before anything is written.
                    strResult = CheckBarcodeByNew(oracleTrConn, sBarCode, sUserInfo);
                    if (!string.IsNullOrEmpty(strResult))
                    {
                        return strResult;
                    }

                    //保存半成品复查表
                    entity.SemiCheckID = Convert.ToInt32(scrapProductId);
                    // Type "2" is written through AddSemiCheckDataNoPass, while "0" and "1" share
                    // AddSemiCheckData. The entity passed on already carries the new review ID
                    // from the assignment just above.
                    if (entity.SemiCheckType == "2")
                    {
                        strResult = AddSemiCheckDataNoPass(oracleTrConn, entity, sUserInfo);//保存不合格的
                    }
                    else
                    {
                        strResult = AddSemiCheckData(oracleTrConn, entity, sUserInfo);//保存合格跟返修的
                    }
                    // A failure while writing the review row ends the call. Nothing after it, such
                    // as scrap, defect or table updates, has run yet.
                    if (!string.IsNullOrEmpty(strResult))
                    {
                        return strResult;
                    }

                    // scrapId stays empty unless type "2" creates a scrap record. It is converted
                    // to a number only inside the type "2" responsibility block, so the empty
                    // value is never converted.
                    string scrapId = "";
                    //保存不合格品记录TP_PM_ScrapProduct
                    if (entity.SemiCheckType == "2")
                    {
                        // The scrap record for a new check uses responsibility type NoStation and
                        // leaves IsPublicBody unset. Both edit paths use ErrorStation and fill
                        // IsPublicBody from the barcode. These are the only differences between
                        // the three scrap-record builders in this method.
                        ScrapProductEntity scrapEntity = new ScrapProductEntity();
                        scrapEntity.BarCode = entity.BarCode;
                        // ScrapType is set from the enum here but overwritten with the literal 2
                        // just before saving, so 2 is the value AddScrapProduct receives. Every
                        // scrap record this method saves therefore has scraptype 2, which the
                        // EditNoPass lookups later search for.
                        scrapEntity.ScrapType = Constant.ScrapType.NoPass.GetHashCode();
                        scrapEntity.ResponType = (int)Constant.ScrapResponType.NoStation;
                        scrapEntity.ScrapDate = dtAccountDate;
                        scrapEntity.Rreason = Constant.SCRAPTYPE_NOPASS;
                        // The record is created already in the Audit status, with the current user
                        // as auditor and the account date as audit date.
                        scrapEntity.AuditStatus = Constant.AuditStatus.Audit.GetHashCode();
                        scrapEntity.Auditor = sUserInfo.UserID;
                        scrapEntity.AuditlDate = dtAccountDate;
                        scrapEntity.AccountDate = dtAccountDate;
                        // Looks up the goods level whose GoodsLevelTypeID is 13 in the user's
                        // account. Only the first returned row is used. If none exists,
                        // GoodsLevelID keeps its default, while GoodsLevelTypeID is still set to
                        // 13 below.
                        sSelectSql = "select GoodsLevelID from tp_mst_goodslevel where GoodsLevelTypeID=13 and accountid=:accountid";
                        DataSet goodsLevelDs = oracleTrConn.GetSqlResultToDs(sSelectSql, new OracleParameter[] { new OracleParameter(":accountid", sUserInfo.AccountID) });
                        if (goodsLevelDs != null && goodsLevelDs.Tables[0].Rows.Count > 0)
                        {
                            scrapEntity.GoodsLevelID = Convert.ToInt32(goodsLevelDs.Tables[0].Rows[0]["GoodsLevelID"]);
                        }
                        scrapEntity.GoodsLevelTypeID = 13;
                        // A second sequence supplies the scrap record's own ID. It is kept in
                        // scrapId so that each responsibility row written later can point back to
                        // this record.
                        sSelectSql = "select SEQ_PM_ScrapProduct_ID.nextval from dual";
                        scrapId = oracleTrConn.GetSqlResultToStr(sSelectSql, null);
                        scrapEntity.ScrapProductID = Convert.ToInt32(scrapId);
                        scrapEntity.ScrapType = 2;
                        // If AddScrapProduct returns a message, the call ends, but the review row
                        // written above remains in the caller's transaction until the caller
                        // decides its fate.
                        strResult = AddScrapProduct(oracleTrConn, scrapEntity, sUserInfo);
                        if (!string.IsNullOrEmpty(strResult))
                        {
                            return strResult;
                        }
                    }

                    //保存缺陷返修记录
                    if (entity.SemiCheckDefects != null)
                    {
                        // This counter limits the new-check path to the first defect in the list.
                        // Only when i is 0 is a defect row written, plus a responsibility row for
                        // type "2"; later entries are only counted. Example: with three defects,
                        // one defect row and at most one responsibility row are saved. The two
                        // edit paths have no counter and save every entry.
                        int i = 0;
                        foreach (SemiCheckDefectEntity cdefectEntity in entity.SemiCheckDefects)
                        {
                            if (i == 0)
                            {
                                // Each defect row is linked to the review by the new review ID,
                                // and an empty or null ScrapResponFlag is stored as "0".
                                cdefectEntity.SemiCheckID = Convert.ToInt32(scrapProductId);
                                cdefectEntity.ScrapResponFlag = string.IsNullOrEmpty(cdefectEntity.ScrapResponFlag) ? "0" : cdefectEntity.ScrapResponFlag;
                                strResult = AddSemiCheckDefect(oracleTrConn, cdefectEntity, sUserInfo);
                                if (!string.IsNullOrEmpty(strResult))
                                {
                                    return strResult;
                                }

                                #region 保存不合格品责任工位记录
                                // Only type "2" items get a responsibility row, which ties the
                                // defect's procedure and user to the scrap record created above.
                                if (entity.SemiCheckType == "2")
                                {
                                    //查询不合格品生产线信息
                                    //保存不合格品责任工位记录
                                    ResponProcedureEntity responEntity = new ResponProcedureEntity();
                                    // Production-line data is read from TP_PM_InProduction. That
                                    // table still holds the barcode's row because the delete for
                                    // type "2" runs only after this loop. If no row is found, the
                                    // line fields and ProductionDataID stay at their defaults.
                                    sSelectSql = "select ProductionLineID,ProductionLineCode,ProductionLineName,ProductionDataID  from TP_PM_InProduction where barcode=:barcode";
                                    OracleParameter[] parasProductionData = new OracleParameter[] { 
                                    new OracleParameter(":barcode",entity.BarCode)};
                                    DataSet ds = oracleTrConn.GetSqlResultToDs(sSelectSql, parasProductionData);
                                    // Only the first row is used; the barcode is expected to match
                                    // a single live row.
                                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                                    {
                                        responEntity.ProductionDataID = Convert.ToInt32(ds.Tables[0].Rows[0]["ProductionDataID"]);
                                        responEntity.ProductionLineID = Convert.ToInt32(ds.Tables[0].Rows[0]["ProductionLineID"]);
                                        responEntity.ProductionLineCode = ds.Tables[0].Rows[0]["ProductionLineCode"].ToString();
                                        responEntity.ProductionLineName = ds.Tables[0].Rows[0]["ProductionLineName"].ToString();
                                    }
                                    responEntity.BarCode = entity.BarCode;
                                    // The procedure and user come from the defect entry, so the
                                    // responsibility row names the procedure and person recorded
                                    // on that defect, together with its remarks.
                                    responEntity.ProcedureID = cdefectEntity.DefectProcedureID;
                                    responEntity.ProcedureCode = cdefectEntity.DefectProcedureCode;
                                    responEntity.ProcedureName = cdefectEntity.DefectProcedureName;
                                    responEntity.UserID = cdefectEntity.DefectUserID;
                                    responEntity.UserCode = cdefectEntity.DefectUserCode;
                                    responEntity.UserName = cdefectEntity.DefectUserName;
                                    responEntity.Remarks = cdefectEntity.Remarks;
                                    // scrapId is non-empty here because this block runs only for
                                    // type "2", the same condition under which it was drawn.
                                    responEntity.ScrapProductID = Convert.ToInt32(scrapId);
                                    // AddSemiCheckResponProcedure receives both the built row and
                                    // the defect entry it was derived from.
                                    strResult = AddSemiCheckResponProcedure(oracleTrConn, responEntity, cdefectEntity, sUserInfo);
                                    if (!string.IsNullOrEmpty(strResult))
                                    {
                                        return strResult;
                                    }
                                }
                                #endregion
                            }
                            i++;
                        }
                    }

                    //修改TP_PM_InProduction表记录
                    if (entity.SemiCheckType == "2")//不合格品
                    {
                        // For type "2", the live row is first stamped with the type-13 goods level
                        // and the new review ID. This update must come before the copy below,
                        // because the copy takes SEMICHECKID straight from this row. If the
                        // subquery finds no level, Oracle stores null in GoodsLevelID; if it finds
                        // more than one, the statement fails with an error.
                        sSelectSql = @"update TP_PM_InProduction set GoodsLevelID=
                                    (
                                     select GoodsLevelID from tp_mst_goodslevel where GoodsLevelTypeID=13 and accountid=:accountid
                                    )
                                    ,GoodsLevelTypeID=13,SemiCheckID=:SemiCheckID,updateuserid=:updateuserid
                                    where barcode=:barcode";

                        OracleParameter[] parasCheckData = new OracleParameter[] { 
                            new OracleParameter(":accountid",sUserInfo.AccountID),
                            new OracleParameter(":SemiCheckID",Convert.ToInt32(scrapProductId)),
                            new OracleParameter(":barcode",entity.BarCode),
                            new OracleParameter(":updateuserid",sUserInfo.UserID)};
                        // The affected-row counts are only added up in rowCountCheckData and never
                        // compared with anything, so they do not influence the returned result.
                        int rowCountCheckData = oracleTrConn.ExecuteNonQuery(sSelectSql, parasCheckData);

                        //保存半成品流程记录表TP_PM_InProductionTrash
                        string sInProTrashSql = @"insert into TP_PM_InProductionTrash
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
                                         ISREWORKFLAG, SEMICHECKID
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
                                       -- GoodsLevelID,
                                        --GoodsLevelTypeID,
                                    (
                                     select GoodsLevelID from tp_mst_goodslevel where GoodsLevelTypeID=13 and accountid=:accountid
                                    )
                                    ,13,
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
                                        ISREWORKFLAG, SEMICHECKID
                                        from TP_PM_InProduction
                                        where barcode=:barcode
                                    ";
                        // The insert above copies the live row into TP_PM_InProductionTrash with
                        // three substitutions: the goods level comes from the type-13 lookup with
                        // type 13, the current user becomes creator and updater, and
                        // FlowProcedureID is written into the ProcedureID column. ISREWORKFLAG and
                        // SEMICHECKID are copied as they stand, so the review ID set by the
                        // preceding update carries over.
                        OracleParameter[] parasInProTrash = new OracleParameter[] { new OracleParameter(":barcode", entity.BarCode),
                            new OracleParameter(":CreateUserID",sUserInfo.UserID),
                            new OracleParameter(":UpdateUserID",sUserInfo.UserID),
                            new OracleParameter(":accountid",sUserInfo.AccountID)};
                        // The copy must run before the delete below, because it selects from the
                        // live row. Reversing the two would insert nothing and lose the row.
                        rowCountCheckData = rowCountCheckData + oracleTrConn.ExecuteNonQuery(sInProTrashSql, parasInProTrash);

                        //保存成功后删半半成品，主表
                        sSelectSql = @"delete tp_pm_inproduction where barcode = :barcode";
                        // The live row is then deleted, so after a new type "2" check the item
                        // exists only in the trash table. This is where the EditNoPass path later
                        // looks for it.
                        parasCheckData = new OracleParameter[] { new OracleParameter(":barcode", entity.BarCode) };
                        rowCountCheckData = rowCountCheckData + oracleTrConn.ExecuteNonQuery(sSelectSql, parasCheckData);
                    }
                    else if (entity.SemiCheckType == "1")//返修品
                    {
                        // Type "1" keeps the row live, marks it for rework with IsReworkFlag 1 and
                        // records the new review ID; no scrap or trash work happens. A new type
                        // "0" check matches neither branch and leaves TP_PM_InProduction
                        // untouched, so its only writes are the review row and its defect row.
                        sSelectSql = @"update TP_PM_InProduction set IsReworkFlag=1,SemiCheckID=:SemiCheckID,updateuserid=:updateuserid
                                    where barcode=:barcode";

                        OracleParameter[] parasCheckData = new OracleParameter[] {
                            new OracleParameter(":SemiCheckID",Convert.ToInt32(scrapProductId)),
                            new OracleParameter(":barcode",entity.BarCode),
                            new OracleParameter(":updateuserid",sUserInfo.UserID) };
                        int rowCountCheckData = oracleTrConn.ExecuteNonQuery(sSelectSql, parasCheckData);
                    }
                }
                else if (entity.SemiCheckEditType == (int)Constant.SemiCheckEditType.EditSemiCheck)//修改
                {
                    // Edit order: CheckBarcodeByEditRework must accept the barcode, and then the
                    // earlier review is invalidated through SetSemiCheckDataValueFlag before any
                    // new row is written. This path handles items whose row is still in
                    // TP_PM_InProduction.
                    strResult = CheckBarcodeByEditRework(oracleTrConn, sBarCode, sUserInfo);
                    if (!string.IsNullOrEmpty(strResult))
                    {
                        return strResult;
                    }

                    //将原来的复查失效
                    strResult = SetSemiCheckDataValueFlag(oracleTrConn, entity, sUserInfo);
                    if (!string.IsNullOrEmpty(strResult))
                    {
                        return strResult;
                    }

                    //保存半成品复查表
                    if (entity.SemiCheckType != "0")//合格不用保存
                    {
                        // Type "0" writes no review row, which matches the absence of a drawn ID.
                        // Types "1" and "2" both go through AddSemiCheckData here, unlike the new
                        // path, where "2" uses AddSemiCheckDataNoPass.
                        entity.SemiCheckID = Convert.ToInt32(scrapProductId);
                        strResult = AddSemiCheckData(oracleTrConn, entity, sUserInfo);
                        if (!string.IsNullOrEmpty(strResult))
                        {
                            return strResult;
                        }
                    }

                    // As in the new path, scrapId is filled only for type "2" and read only inside
                    // the type "2" responsibility block.
                    string scrapId = "";
                    //保存不合格品记录TP_PM_ScrapProduct
                    if (entity.SemiCheckType == "2")
                    {
                        // This is the same scrap record as in the new path, except that the
                        // responsibility type is ErrorStation and IsPublicBody is read for the
                        // barcode through IsPubilcByBarCode.
                        ScrapProductEntity scrapEntity = new ScrapProductEntity();
                        scrapEntity.BarCode = entity.BarCode;
                        scrapEntity.ScrapType = Constant.ScrapType.NoPass.GetHashCode();
                        scrapEntity.ResponType = (int)Constant.ScrapResponType.ErrorStation;
                        scrapEntity.ScrapDate = dtAccountDate;
                        scrapEntity.Rreason = Constant.SCRAPTYPE_NOPASS;
                        scrapEntity.AuditStatus = Constant.AuditStatus.Audit.GetHashCode();
                        scrapEntity.Auditor = sUserInfo.UserID;
                        scrapEntity.AuditlDate = dtAccountDate;
                        scrapEntity.AccountDate = dtAccountDate;
                        sSelectSql = "select GoodsLevelID from tp_mst_goodslevel where GoodsLevelTypeID=13 and accountid=:accountid";
                        DataSet goodsLevelDs = oracleTrConn.GetSqlResultToDs(sSelectSql, new OracleParameter[] { new OracleParameter(":accountid", sUserInfo.AccountID) });
                        if (goodsLevelDs != null && goodsLevelDs.Tables[0].Rows.Count > 0)
                        {
                            scrapEntity.GoodsLevelID = Convert.ToInt32(goodsLevelDs.Tables[0].Rows[0]["GoodsLevelID"]);
                        }
                        scrapEntity.GoodsLevelTypeID = 13;
                        scrapEntity.IsPublicBody = IsPubilcByBarCode(oracleTrConn, entity.BarCode);
                        sSelectSql = "select SEQ_PM_ScrapProduct_ID.nextval from dual";
                        scrapId = oracleTrConn.GetSqlResultToStr(sSelectSql, null);
                        scrapEntity.ScrapProductID = Convert.ToInt32(scrapId);
                        scrapEntity.ScrapType = 2;
                        strResult = AddScrapProduct(oracleTrConn, scrapEntity, sUserInfo);
                        if (!string.IsNullOrEmpty(strResult))
                        {
                            return strResult;
                        }
                    }

                    //保存缺陷返修记录
                    if (entity.SemiCheckDefects != null)
                    {
                        // Unlike the new path, every defect in the list is saved. For type "2",
                        // each defect gets its own responsibility row, and all of them point at
                        // the single scrap record. Example: two defects on a type "2" edit give
                        // two defect rows and two responsibility rows, both carrying the same
                        // scrapId.
                        foreach (SemiCheckDefectEntity cdefectEntity in entity.SemiCheckDefects)
                        {
                            cdefectEntity.SemiCheckID = Convert.ToInt32(scrapProductId);
                            cdefectEntity.ScrapResponFlag = string.IsNullOrEmpty(cdefectEntity.ScrapResponFlag) ? "0" : cdefectEntity.ScrapResponFlag;
                            strResult = AddSemiCheckDefect(oracleTrConn, cdefectEntity, sUserInfo);
                            if (!string.IsNullOrEmpty(strResult))
                            {
                                return strResult;
                            }

                            #region 保存不合格品责任工位记录
                            if (entity.SemiCheckType == "2")
                            {
                                //查询不合格品生产线信息
                                //保存不合格品责任工位记录
                                ResponProcedureEntity responEntity = new ResponProcedureEntity();
                                // The line data again comes from TP_PM_InProduction, which still
                                // exists here because the move to trash happens after this loop.
                                // The same query runs once for each defect.
                                sSelectSql = "select ProductionLineID,ProductionLineCode,ProductionLineName,ProductionDataID  from TP_PM_InProduction where barcode=:barcode";
                                OracleParameter[] parasProductionData = new OracleParameter[] { 
                                    new OracleParameter(":barcode",entity.BarCode)};
                                DataSet ds = oracleTrConn.GetSqlResultToDs(sSelectSql, parasProductionData);
                                if (ds != null && ds.Tables[0].Rows.Count > 0)
                                {
                                    responEntity.ProductionDataID = Convert.ToInt32(ds.Tables[0].Rows[0]["ProductionDataID"]);
                                    responEntity.ProductionLineID = Convert.ToInt32(ds.Tables[0].Rows[0]["ProductionLineID"]);
                                    responEntity.ProductionLineCode = ds.Tables[0].Rows[0]["ProductionLineCode"].ToString();
                                    responEntity.ProductionLineName = ds.Tables[0].Rows[0]["ProductionLineName"].ToString();
                                }
                                responEntity.BarCode = entity.BarCode;
                                responEntity.ProcedureID = cdefectEntity.DefectProcedureID;
                                responEntity.ProcedureCode = cdefectEntity.DefectProcedureCode;
                                responEntity.ProcedureName = cdefectEntity.DefectProcedureName;
                                responEntity.UserID = cdefectEntity.DefectUserID;
                                responEntity.UserCode = cdefectEntity.DefectUserCode;
                                responEntity.UserName = cdefectEntity.DefectUserName;
                                responEntity.Remarks = cdefectEntity.Remarks;
                                responEntity.ScrapProductID = Convert.ToInt32(scrapId);
                                strResult = AddSemiCheckResponProcedure(oracleTrConn, responEntity, cdefectEntity, sUserInfo);
                                if (!string.IsNullOrEmpty(strResult))
                                {
                                    return strResult;
                                }
                            }
                            #endregion
                        }
                    }

                    //修改TP_PM_InProduction表记录
                    if (entity.SemiCheckType == "2")//不合格品
                    {
                        // The edit version of the type "2" update also sets IsReworkFlag to 0,
                        // which the new-path update does not do. The update still has to come
                        // before the copy into the trash table.
                        sSelectSql = @"update TP_PM_InProduction set GoodsLevelID=  (
                                     select GoodsLevelID from tp_mst_goodslevel where GoodsLevelTypeID=13 and accountid=:accountid
                                    ),GoodsLevelTypeID=13,SemiCheckID=:SemiCheckID,IsReworkFlag=0,
                                  updateuserid=:updateuserid
                                    where barcode=:barcode";

                        OracleParameter[] parasCheckData = new OracleParameter[] { 
                            new OracleParameter(":SemiCheckID",Convert.ToInt32(scrapProductId)),
                            new OracleParameter(":barcode",entity.BarCode),
                            new OracleParameter(":updateuserid",sUserInfo.UserID),
                            new OracleParameter(":accountid",sUserInfo.AccountID)};
                        int rowCountCheckData = oracleTrConn.ExecuteNonQuery(sSelectSql, parasCheckData);

                        //保存半成品流程记录表TP_PM_InProductionTrash
                        string sInProTrashSql = @"insert into TP_PM_InProductionTrash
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
                                        logoid, SEMICHECKID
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
                                        -- GoodsLevelID,
                                        --GoodsLevelTypeID,
                                    (
                                     select GoodsLevelID from tp_mst_goodslevel where GoodsLevelTypeID=13 and accountid=:accountid
                                    )
                                    ,13,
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
                                        :SemiCheckID
                                        from TP_PM_InProduction
                                        where barcode=:barcode
                                    ";
                        // Unlike the new-path copy, this insert has no ISREWORKFLAG column, and it
                        // binds SEMICHECKID from entity.SemiCheckID, which was set from the ID
                        // drawn at the start. The substitutions for goods level, the two user
                        // columns and ProcedureID are the same.
                        parasCheckData = new OracleParameter[] { 
                            new OracleParameter(":barcode",entity.BarCode),
                            new OracleParameter(":CreateUserID",sUserInfo.UserID),
                            new OracleParameter(":UpdateUserID",sUserInfo.UserID), 
                            new OracleParameter(":SemiCheckID",entity.SemiCheckID),
                            new OracleParameter(":accountid",sUserInfo.AccountID)};
                        // The copy again comes before the delete so that it can still read the
                        // live row.
                        rowCountCheckData = rowCountCheckData + oracleTrConn.ExecuteNonQuery(sInProTrashSql, parasCheckData);

                        //保存成功后删半半成品，主表
                        sSelectSql = @"delete tp_pm_inproduction where barcode = :barcode";
                        parasCheckData = new OracleParameter[] { new OracleParameter(":barcode", entity.BarCode) };
                        // Deleting the live row completes the move, so the item can afterwards be
                        // reached only through the EditNoPass path.
                        rowCountCheckData = rowCountCheckData + oracleTrConn.ExecuteNonQuery(sSelectSql, parasCheckData);
                    }
                    else if (entity.SemiCheckType == "1")//返修品
                    {
                        // Type "1" marks the row for rework and records the new review ID, in the
                        // same way as the new path.
                        sSelectSql = @"update TP_PM_InProduction set IsReworkFlag=1,SemiCheckID=:SemiCheckID,updateuserid=:updateuserid
                                    where barcode=:barcode";

                        OracleParameter[] parasCheckData = new OracleParameter[] { 
                            new OracleParameter(":SemiCheckID",Convert.ToInt32(scrapProductId)),
                            new OracleParameter(":barcode",entity.BarCode),
                            new OracleParameter(":updateuserid",sUserInfo.UserID)
                        };
                        int rowCountCheckData = oracleTrConn.ExecuteNonQuery(sSelectSql, parasCheckData);
                    }
                    else if (entity.SemiCheckType == "0")//合格品
                    {
                        // Type "0" clears any earlier rework marking: IsReworkFlag goes back to 0
                        // and SemiCheckID to null, leaving the row live with no current review.
                        sSelectSql = @"update TP_PM_InProduction set IsReworkFlag=0,SemiCheckID=null,updateuserid=:updateuserid
                                    where barcode=:barcode";

                        OracleParameter[] parasCheckData = new OracleParameter[] { 
                            new OracleParameter(":barcode",entity.BarCode),
                            new OracleParameter(":updateuserid",sUserInfo.UserID)};
                        int rowCountCheckData = oracleTrConn.ExecuteNonQuery(sSelectSql, parasCheckData);
                    }
                }
                else if (entity.SemiCheckEditType == (int)Constant.SemiCheckEditType.EditNoPass)//修改不合格品
                {
                    // EditNoPass re-judges an item whose row sits in TP_PM_InProductionTrash. For
                    // type "2" this branch replaces the item's scrap history in place. For types
                    // "1" and "2"... for types "1" and "0" it moves the row back to
                    // TP_PM_InProduction and deactivates the old scrap record.
                    strResult = CheckBarcodeByEditNoPass(oracleTrConn, sBarCode, sUserInfo);
                    if (!string.IsNullOrEmpty(strResult))
                    {
                        return strResult;
                    }

                    //将原来的复查失效
                    strResult = SetSemiCheckDataValueFlag(oracleTrConn, entity, sUserInfo);
                    if (!string.IsNullOrEmpty(strResult))
                    {
                        return strResult;
                    }

                    //保存半成品复查表
                    if (entity.SemiCheckType != "0")//合格不用保存
                    {
                        entity.SemiCheckID = Convert.ToInt32(scrapProductId);
                        // In this path the review row is written through AddSemiCheckDataTrash
                        // rather than AddSemiCheckData.
                        strResult = AddSemiCheckDataTrash(oracleTrConn, entity, sUserInfo);
                        if (!string.IsNullOrEmpty(strResult))
                        {
                            return strResult;
                        }
                    }

                    //修改原来的不合格品记录为失效
                    OracleParameter[] parasCheckDataTrash = null;
                    // parasCheckDataTrash and rowCountCheckDataTrash are shared by the three type
                    // branches below. The counts are only accumulated and never change the result.
                    int rowCountCheckDataTrash = 0;
                    // Type "2" order: find and deactivate the old active scrap record and its
                    // responsibility rows, restamp the trash row, then write a new scrap record,
                    // defect rows and responsibility rows.
                    if (entity.SemiCheckType == "2")
                    {
                        // Finds the previous scrap record as the highest scrapproductid among
                        // records for this barcode with auditstatus 1, valueflag '1' and scraptype
                        // '2'. The same query appears in all three type branches of this path.
                        sSelectSql = @"select max(sp.scrapproductid) scrapproductid
  from TP_PM_ScrapProduct sp
 where sp.barcode = :barcode
   and sp.auditstatus = 1
   and sp.valueflag = '1'
   and sp.scraptype = '2'";
                        parasCheckDataTrash = new OracleParameter[] { new OracleParameter(":barcode", entity.BarCode) };

                        string sPassId = oracleTrConn.GetSqlResultToStr(sSelectSql, parasCheckDataTrash);
                        // The record is deactivated by setting valueflag to '0', and backouttime
                        // is set to the database's sysdate rather than the account date used
                        // elsewhere.
                        sSelectSql = @"update TP_PM_ScrapProduct set valueflag='0', updateuserid=:updateuserid, backouttime=sysdate where scrapproductid=:scrapproductid";
                        parasCheckDataTrash = new OracleParameter[] { new OracleParameter(":updateuserid", sUserInfo.UserID), new OracleParameter(":scrapproductid", sPassId) };
                        rowCountCheckDataTrash = oracleTrConn.ExecuteNonQuery(sSelectSql, parasCheckDataTrash);
                        // The responsibility update binds the same two parameters, so every
                        // responsibility row of that scrap record is deactivated together with it.
                        sSelectSql = @"update TP_PM_ResponProcedure set valueflag='0', updateuserid=:updateuserid where scrapproductid=:scrapproductid";
                        rowCountCheckDataTrash = rowCountCheckDataTrash + oracleTrConn.ExecuteNonQuery(sSelectSql, parasCheckDataTrash);

                        //修改TP_PM_InProductionTrash
                        sSelectSql = @"update TP_PM_InProductionTrash set GoodsLevelID= (
                                     select GoodsLevelID from tp_mst_goodslevel where GoodsLevelTypeID=13 and accountid=:accountid
                                    ),GoodsLevelTypeID=13,SemiCheckID=:SemiCheckID where barcode=:barcode";
                        // The trash row gets the type-13 goods level again, plus the new review ID
                        // from entity.SemiCheckID, so it points at the replacement review.
                        OracleParameter[] parasCheckDataTrash1 = new OracleParameter[] { new OracleParameter(":barcode", entity.BarCode), 
                            new OracleParameter(":accountid", sUserInfo.AccountID), 
                            new OracleParameter(":SemiCheckID", entity.SemiCheckID) };
                        int rowCountCheckDataTrash1 = oracleTrConn.ExecuteNonQuery(sSelectSql, parasCheckDataTrash1);

                        // The nested type "2" test repeats the enclosing condition, so its body
                        // always runs in this branch.
                        string scrapId = "";
                        //保存不合格品记录TP_PM_ScrapProduct
                        if (entity.SemiCheckType == "2")
                        {
                            // Built the same way as in the plain edit path, with ErrorStation and
                            // IsPublicBody, so the new active record replaces the one deactivated
                            // above.
                            ScrapProductEntity scrapEntity = new ScrapProductEntity();
                            scrapEntity.BarCode = entity.BarCode;
                            scrapEntity.ScrapType = Constant.ScrapType.NoPass.GetHashCode();
                            scrapEntity.ResponType = (int)Constant.ScrapResponType.ErrorStation;
                            scrapEntity.ScrapDate = dtAccountDate;
                            scrapEntity.Rreason = Constant.SCRAPTYPE_NOPASS;
                            scrapEntity.AuditStatus = Constant.AuditStatus.Audit.GetHashCode();
                            scrapEntity.Auditor = sUserInfo.UserID;
                            scrapEntity.AuditlDate = dtAccountDate;
                            scrapEntity.AccountDate = dtAccountDate;
                            sSelectSql = "select GoodsLevelID from tp_mst_goodslevel where GoodsLevelTypeID=13 and accountid=:accountid";
                            DataSet goodsLevelDs = oracleTrConn.GetSqlResultToDs(sSelectSql, new OracleParameter[] { new OracleParameter(":accountid", sUserInfo.AccountID) });
                            if (goodsLevelDs != null && goodsLevelDs.Tables[0].Rows.Count > 0)
                            {
                                scrapEntity.GoodsLevelID = Convert.ToInt32(goodsLevelDs.Tables[0].Rows[0]["GoodsLevelID"]);
                            }
                            scrapEntity.GoodsLevelTypeID = 13;
                            scrapEntity.IsPublicBody = IsPubilcByBarCode(oracleTrConn, entity.BarCode);
                            sSelectSql = "select SEQ_PM_ScrapProduct_ID.nextval from dual";
                            scrapId = oracleTrConn.GetSqlResultToStr(sSelectSql, null);
                            scrapEntity.ScrapProductID = Convert.ToInt32(scrapId);
                            scrapEntity.ScrapType = 2;
                            strResult = AddScrapProduct(oracleTrConn, scrapEntity, sUserInfo);
                            if (!string.IsNullOrEmpty(strResult))
                            {
                                return strResult;
                            }
                        }

                        //保存缺陷返修记录
                        if (entity.SemiCheckDefects != null)
                        {
                            // Every defect is saved, as in the plain edit path, and each gets a
                            // responsibility row pointing at the new scrap record.
                            foreach (SemiCheckDefectEntity cdefectEntity in entity.SemiCheckDefects)
                            {
                                cdefectEntity.SemiCheckID = Convert.ToInt32(scrapProductId);
                                cdefectEntity.ScrapResponFlag = string.IsNullOrEmpty(cdefectEntity.ScrapResponFlag) ? "0" : cdefectEntity.ScrapResponFlag;
                                strResult = AddSemiCheckDefect(oracleTrConn, cdefectEntity, sUserInfo);
                                if (!string.IsNullOrEmpty(strResult))
                                {
                                    return strResult;
                                }

                                #region 保存不合格品责任工位记录
                                if (entity.SemiCheckType == "2")
                                {
                                    //查询不合格品生产线信息
                                    //保存不合格品责任工位记录
                                    ResponProcedureEntity responEntity = new ResponProcedureEntity();
                                    // Unlike the other paths, production-line data is read from
                                    // TP_PM_InProductionTrash, because at this point the item's
                                    // only row is there.
                                    sSelectSql = "select ProductionLineID,ProductionLineCode,ProductionLineName,ProductionDataID  from TP_PM_InProductionTrash where barcode=:barcode";
                                    OracleParameter[] parasProductionData = new OracleParameter[] { 
                                    new OracleParameter(":barcode",entity.BarCode)};
                                    DataSet ds = oracleTrConn.GetSqlResultToDs(sSelectSql, parasProductionData);
                                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                                    {
                                        responEntity.ProductionDataID = Convert.ToInt32(ds.Tables[0].Rows[0]["ProductionDataID"]);
                                        responEntity.ProductionLineID = Convert.ToInt32(ds.Tables[0].Rows[0]["ProductionLineID"]);
                                        responEntity.ProductionLineCode = ds.Tables[0].Rows[0]["ProductionLineCode"].ToString();
                                        responEntity.ProductionLineName = ds.Tables[0].Rows[0]["ProductionLineName"].ToString();
                                    }
                                    responEntity.BarCode = entity.BarCode;
                                    responEntity.ProcedureID = cdefectEntity.DefectProcedureID;
                                    responEntity.ProcedureCode = cdefectEntity.DefectProcedureCode;
                                    responEntity.ProcedureName = cdefectEntity.DefectProcedureName;
                                    responEntity.UserID = cdefectEntity.DefectUserID;
                                    responEntity.UserCode = cdefectEntity.DefectUserCode;
                                    responEntity.UserName = cdefectEntity.DefectUserName;
                                    responEntity.Remarks = cdefectEntity.Remarks;
                                    responEntity.ScrapProductID = Convert.ToInt32(scrapId);
                                    strResult = AddSemiCheckResponProcedure(oracleTrConn, responEntity, cdefectEntity, sUserInfo);
                                    if (!string.IsNullOrEmpty(strResult))
                                    {
                                        return strResult;
                                    }
                                }
                                #endregion
                            }
                        }
                    }
                    else if (entity.SemiCheckType == "1")//返修
                    {
                        //返修品保存半成品
                        string createInProduction = @"insert into TP_PM_InProduction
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
                                        IsReworkFlag,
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
                                        null,
                                        null,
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
                                        1,
                                        :SemiCheckID
                                        from TP_PM_InProductionTrash
                                        where barcode=:barcode
                                    ";
                        // The insert above moves the row back from the trash table to
                        // TP_PM_InProduction. GoodsLevelID and GoodsLevelTypeID are cleared,
                        // IsReworkFlag becomes 1, SemiCheckID becomes the new review ID, the
                        // current user becomes creator and updater, and FlowProcedureID is again
                        // written into ProcedureID.
                        OracleParameter[] parasCreateInProduction = new OracleParameter[] { 
                            new OracleParameter(":barcode",entity.BarCode),
                            new OracleParameter(":SemiCheckID",entity.SemiCheckID),
                            new OracleParameter(":CreateUserID",sUserInfo.UserID),
                            new OracleParameter(":UpdateUserID",sUserInfo.UserID)
                        };
                        // The insert must run before the trash row is deleted further down, since
                        // it selects from that row.
                        int rowCountCreateInProduction = oracleTrConn.ExecuteNonQuery(createInProduction, parasCreateInProduction);

                        // The previous scrap record is found and deactivated in the same way as
                        // for type "2", and here no replacement record is created.
                        sSelectSql = @"select max(sp.scrapproductid) scrapproductid
  from TP_PM_ScrapProduct sp
 where sp.barcode = :barcode
   and sp.auditstatus = 1
   and sp.valueflag = '1'
   and sp.scraptype = '2'";
                        parasCheckDataTrash = new OracleParameter[] { new OracleParameter(":barcode", entity.BarCode) };

                        string sPassId = oracleTrConn.GetSqlResultToStr(sSelectSql, parasCheckDataTrash);
                        sSelectSql = @"update TP_PM_ScrapProduct set valueflag='0', updateuserid=:updateuserid, backouttime=sysdate where scrapproductid=:scrapproductid";
                        parasCheckDataTrash = new OracleParameter[] { new OracleParameter(":updateuserid", sUserInfo.UserID), new OracleParameter(":scrapproductid", sPassId) };
                        rowCountCheckDataTrash = oracleTrConn.ExecuteNonQuery(sSelectSql, parasCheckDataTrash);
                        sSelectSql = @"update TP_PM_ResponProcedure set valueflag='0', updateuserid=:updateuserid where scrapproductid=:scrapproductid";
                        // Responsibility rows of the deactivated scrap record are switched off
                        // with the same parameter pair.
                        rowCountCheckDataTrash = rowCountCheckDataTrash + oracleTrConn.ExecuteNonQuery(sSelectSql, parasCheckDataTrash);

                        //删除半成品记录TP_PM_InProductionTrash
                        sSelectSql = @"delete from TP_PM_InProductionTrash where barcode=:barcode";
                        // Only after the copy and the scrap deactivation is the trash row removed,
                        // which completes the move back to the live table.
                        OracleParameter[] parasDelInProTrash = new OracleParameter[] { new OracleParameter(":barcode", entity.BarCode) };
                        int rowCountDelInProTrash = oracleTrConn.ExecuteNonQuery(sSelectSql, parasDelInProTrash);

                        //修改半成品复查主表为没有等级
                        sSelectSql = @"update TP_PM_SemiCheck set GoodsLevelID=null,GoodsLevelTypeID=null where SemiCheckID=:SemiCheckID";
                        // The review just written is stripped of its goods level. It is found
                        // through scrapProductId, which holds the review ID drawn at the start.
                        OracleParameter[] parasUpdateSemiCheck = new OracleParameter[] { new OracleParameter(":SemiCheckID", scrapProductId) };
                        rowCountDelInProTrash = rowCountDelInProTrash + oracleTrConn.ExecuteNonQuery(sSelectSql, parasUpdateSemiCheck);

                        //保存缺陷返修记录
                        if (entity.SemiCheckDefects != null)
                        {
                            // For rework, defect rows are saved for every entry, but no scrap or
                            // responsibility rows are made.
                            foreach (SemiCheckDefectEntity cdefectEntity in entity.SemiCheckDefects)
                            {
                                cdefectEntity.SemiCheckID = Convert.ToInt32(scrapProductId);
                                cdefectEntity.ScrapResponFlag = string.IsNullOrEmpty(cdefectEntity.ScrapResponFlag) ? "0" : cdefectEntity.ScrapResponFlag;
                                strResult = AddSemiCheckDefect(oracleTrConn, cdefectEntity, sUserInfo);
                                if (!string.IsNullOrEmpty(strResult))
                                {
                                    return strResult;
                                }
                            }
                        }
                    }
                    else if (entity.SemiCheckType == "0")
                    {
                        //合格品保存半成品
                        string createInProduction = @"insert into TP_PM_InProduction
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
                                        IsReworkFlag,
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
                                        null,
                                        null,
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
                                        0,
                                        null
                                        from TP_PM_InProductionTrash
                                        where barcode=:barcode
                                    ";
                        // For type "0", the row returns to TP_PM_InProduction with no goods level,
                        // IsReworkFlag 0 and a null SemiCheckID. This matches the fact that no
                        // review row was written for it above.
                        OracleParameter[] parasCreateInProduction = new OracleParameter[] { 
                            new OracleParameter(":barcode",entity.BarCode),
                            new OracleParameter(":CreateUserID",sUserInfo.UserID),
                            new OracleParameter(":UpdateUserID",sUserInfo.UserID)
                        };
                        // As for rework, this insert comes before the trash delete that it depends
                        // on.
                        int rowCountCreateInProduction = oracleTrConn.ExecuteNonQuery(createInProduction, parasCreateInProduction);

                        sSelectSql = @"select max(sp.scrapproductid) scrapproductid
  from TP_PM_ScrapProduct sp
 where sp.barcode = :barcode
   and sp.auditstatus = 1
   and sp.valueflag = '1'
   and sp.scraptype = '2'";
                        parasCheckDataTrash = new OracleParameter[] { new OracleParameter(":barcode", entity.BarCode) };

                        // The old scrap record and its responsibility rows are deactivated just as
                        // for type "1".
                        string sPassId = oracleTrConn.GetSqlResultToStr(sSelectSql, parasCheckDataTrash);
                        sSelectSql = @"update TP_PM_ScrapProduct set valueflag='0', updateuserid=:updateuserid, backouttime=sysdate where scrapproductid=:scrapproductid";
                        parasCheckDataTrash = new OracleParameter[] { new OracleParameter(":updateuserid", sUserInfo.UserID), new OracleParameter(":scrapproductid", sPassId) };
                        rowCountCheckDataTrash = oracleTrConn.ExecuteNonQuery(sSelectSql, parasCheckDataTrash);
                        sSelectSql = @"update TP_PM_ResponProcedure set valueflag='0', updateuserid=:updateuserid where scrapproductid=:scrapproductid";
                        rowCountCheckDataTrash = rowCountCheckDataTrash + oracleTrConn.ExecuteNonQuery(sSelectSql, parasCheckDataTrash);

                        sSelectSql = @"delete from TP_PM_InProductionTrash where barcode=:barcode";
                        parasCheckDataTrash = new OracleParameter[] { new OracleParameter(":barcode", entity.BarCode) };
                        // The trash row is deleted last. No defect rows are saved for type "0" in
                        // this path, even if defects were supplied.
                        rowCountCheckDataTrash = rowCountCheckDataTrash + oracleTrConn.ExecuteNonQuery(sSelectSql, parasCheckDataTrash);
                    }
                }

                // Reaching this line means no step reported a message, so the result is empty. It
                // is also empty when SemiCheckEditType matches none of the three modes; in that
                // case only the account-date query has run and nothing is written.
                return strResult;
            }
            catch (Exception errorMsg)
            {
                // Any exception, including the empty-barcode one and database errors, is passed
                // on. The transaction passed in is left for the caller to commit or roll back.
                throw errorMsg;
            }
        }
#endregion
    }
}
