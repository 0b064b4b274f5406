/*
 * Records a scrapped product in one Oracle transaction. It locks the in-production row for the
 * barcode and returns -7 without writing anything if that row is missing, already flagged, or at a
 * different procedure than the caller names. Otherwise it inserts a scrap row under a
 * sequence-generated id. For AuditStatus 1 the piece is copied into a trash table and removed from
 * in-production; for any other status only its scrap flag changes. Depending on the responsibility
 * type, it inserts a responsible-procedure row and one responsible row per person, each with an
 * equal share of the fine, and then fills summary columns on the scrap row from those rows. The
 * method commits only when the scrap insert wrote a row, returns that count, and on any exception
 * rolls back and rethrows.
 */
using System;
using System.Data;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using System.Collections.Generic;
using System.Text;
using System.Data.Common;
using Oracle.DataAccess.Client;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogicDAL
    {
        #region 新加代码
        /// <summary>
        /// 新加代码: 废品录入人员管理保存/更新
        /// </summary>
        /// <param name="SProductEntity">废品信息表实例</param>
        /// <param name="RProcedureEntity">责任工序表实例</param>
        /// <param name="SResponsibleList">责任人集合</param>
        /// <returns></returns>
        public static int AddScrapProduct(ScrapProductEntity SProductEntity, ResponProcedureEntity RProcedureEntity, List<ScrapResponsibleEntity> SResponsibleList, SUserInfo userInfo)
        {
            // iCount receives the row count of the TP_PM_ScrapProduct insert; it alone decides
            // between commit and rollback at the end and is the value the method returns.
            int iCount = 0;
            int iaddCount = 0;
            int iaddCount2 = 0;

            // Every statement below runs through this one transaction object, so the row lock,
            // inserts, deletes and updates are committed or rolled back together.
            IDBTransaction dbTran = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);

            try
            {
                // Connect sits inside the try so a failure here also reaches the catch block,
                // which rolls back only when the connection state reports Open.
                dbTran.Connect();

                // Stays DBNull for unaudited entries (AuditStatus 0), so the AuditDate column is
                // written as null.
                object AuditlDate = DBNull.Value;

                // Any non-zero AuditStatus, not just 1, stamps an audit date; the time is read
                // from the database clock so it matches the sysdate values the inserts write.
                if (SProductEntity.AuditStatus != 0)
                {
                    string SQL = "select sysdate from dual";
                    object oT = dbTran.GetSqlResultToObj(SQL, null);
                    if (oT == null || oT == DBNull.Value)
                    {
                        // An empty result aborts the whole save through the catch block, which
                        // rolls back and rethrows.
                        throw new Exception("SystemDateTimeError");
                    }
                    AuditlDate = Convert.ToDateTime(oT);
                }

                // These stay null or empty only on paths that return -7; otherwise they are filled
                // from the locked in-production row and later written to the scrap row in place of
                // any procedure data on the entity.
                int? iInproductionID = null;
                int? iProcedureId = null;
                string sProcedureName = string.Empty;
                string sProcedureCode = string.Empty;


                // FOR UPDATE locks the barcode's in-production row until commit or rollback, so a
                // second save for the same barcode waits here and then reads the flag or deletion
                // the first one left. The left join keeps the row even when no procedure matches
                // its procedure id.
                string SqlSelect = @"select tp_pm_inproduction.productiondataid,
                                               tp_pc_procedure.procedureid,
                                               tp_pc_procedure.procedurename,
                                               tp_pc_procedure.procedurecode, tp_pm_inproduction.InScrapFlag
                                          from tp_pm_inproduction
                                          left join tp_pc_procedure
                                          on tp_pm_inproduction.procedureid=tp_pc_procedure.procedureid
                                         where tp_pm_inproduction.barcode = :barcode
                                    for update";

                // The barcode is the only filter, bound as NVarchar2 from the entity's BarCode.
                OracleParameter[] ParamsSelect = {
                                            new OracleParameter(":Barcode",OracleDbType.NVarchar2,SProductEntity.BarCode,ParameterDirection.Input)
                                          };

                // Only the first returned row is read; a missing dataset or an empty result is
                // handled the same as a rejected barcode.
                DataSet dsProductionID = dbTran.GetSqlResultToDs(SqlSelect, ParamsSelect);

                if (dsProductionID != null && dsProductionID.Tables[0].Rows.Count > 0)
                {
                    // The ids go through Convert.ToInt32, while the procedure name and code are
                    // read with ToString, so a null from the left join becomes an empty string.
                    iInproductionID = Convert.ToInt32(dsProductionID.Tables[0].Rows[0]["productiondataid"]);
                    iProcedureId = Convert.ToInt32(dsProductionID.Tables[0].Rows[0]["procedureid"]);
                    sProcedureName = dsProductionID.Tables[0].Rows[0]["procedurename"].ToString();
                    sProcedureCode = dsProductionID.Tables[0].Rows[0]["procedurecode"].ToString();
                    // The flag is compared as text, so only the exact string "1" rejects. An
                    // unaudited entry sets it to '1' further down, which blocks any further entry
                    // for the barcode through this method while it stays '1'.
                    string InScrapFlag = dsProductionID.Tables[0].Rows[0]["InScrapFlag"].ToString();
                    if (InScrapFlag == "1")
                    {
                        return -7;
                    }
                }
                else
                {
                    // No in-production row exists for the barcode, so nothing is written; the
                    // finally block still closes the connection.
                    return -7;
                }


                // The piece must be at the procedure the caller names. Example: the locked row has
                // procedureid 12 and the entity carries 15, so -7 is returned. A null ProcedureID
                // on the entity also differs from 12 under nullable comparison and is rejected the
                // same way.
                if (iProcedureId != SProductEntity.ProcedureID)
                {
                    return -7;
                }
                // One builder is reused for every statement below; each use starts with Clear so
                // no earlier SQL text remains in it.
                StringBuilder strBuilder = new StringBuilder();

                //序列生成语句
                strBuilder.Clear();
                strBuilder.Append("select SEQ_PM_ScrapProduct_ID.nextval from dual");

                // The id is taken from the sequence before the insert so the same value can go
                // into the responsible-procedure and responsible rows and serve as the key of the
                // later summary updates.
                int iScrapProductID = Convert.ToInt32(dbTran.GetSqlResultToStr(strBuilder.ToString(), null));

                #region 准备语句-插入TP_PM_ScrapProduct

                strBuilder.Clear();
                // The column list and the values list must keep the same order and count.
                // SettlementFlag is fixed at 0 and ValueFlag at 1, the create and update times
                // come from sysdate, and OPTimeStamp comes from systimestamp.
                strBuilder.Append("Insert into TP_PM_ScrapProduct");
                strBuilder.Append("(ScrapProductID,Barcode,ProductionLineID,ProductionLineCode,ProductionLineName,");
                strBuilder.Append("GoodsID,GoodsCode,GoodsName,GroutingDailyID,GroutingDailyDetailID,");
                strBuilder.Append("GroutingDate,GroutingLineID,GroutingLineCode,GroutingLineName,");
                strBuilder.Append("GMouldTypeID,GroutingLineDetailID,GroutingMouldCode,MouldCode,");
                strBuilder.Append("GoodsLevelID,GoodsLevelTypeID,ResponType,ScrapDate,Rreason,");
                strBuilder.Append("Remarks,AuditStatus,");
                strBuilder.Append("SettlementFlag,AccountID,ValueFlag,CreateTime,CreateUserID,");
                strBuilder.Append("UpdateTime,UpdateUserID,OPTimeStamp,GroutingUserID,GroutingUserCode,GroutingNum,IsPublicBody,IsReFire,ScrapFine,Auditor,AuditDate,SpecialRepairflag,Procedureid,ProcedureName,ProcedureCode,logoid,ProductionDataID)");
                strBuilder.Append("values(:ScrapProductID,:Barcode,:ProductionLineID,:ProductionLineCode,:ProductionLineName,");
                strBuilder.Append(":GoodsID,:GoodsCode,:GoodsName,:GroutingDailyID,:GroutingDailyDetailID,");
                strBuilder.Append(":GroutingDate,:GroutingLineID,:GroutingLineCode,:GroutingLineName,");
                strBuilder.Append(":GMouldTypeID,:GroutingLineDetailID,:GroutingMouldCode,:MouldCode,");
                strBuilder.Append(":GoodsLevelID,:GoodsLevelTypeID,:ResponType,:ScrapDate,:Rreason,");
                strBuilder.Append(":Remarks,:AuditStatus,");
                strBuilder.Append("0,:AccountID,1,sysdate,:CreateUserID,");
                strBuilder.Append("sysdate,:UpdateUserID,systimestamp,:GroutingUserID,:GroutingUserCode,:GroutingNum,:IsPublicBody,:IsReFire,:ScrapFine,:Auditor,:AuditlDate,:SpecialRepairflag,:Procedureid,:ProcedureName,:ProcedureCode,:logoid,:ProductionDataID)");

                // Auditor is always the current user, even for unaudited entries whose AuditDate
                // is null. SpecialRepairflag falls back to 0 when null, and the procedure id, name
                // and code come from the locked row rather than from the entity.
                OracleParameter[] ParamsScrapProduct = { 
                                                   new OracleParameter(":ScrapProductID",OracleDbType.Int32,iScrapProductID,ParameterDirection.Input),
                                                   new OracleParameter(":Barcode",OracleDbType.NVarchar2,SProductEntity.BarCode,ParameterDirection.Input),
                                                   new OracleParameter(":ProductionLineID",OracleDbType.Int32,SProductEntity.ProductionLineID,ParameterDirection.Input),
                                                   new OracleParameter(":ProductionLineCode",OracleDbType.NVarchar2,SProductEntity.ProductionLineCode,ParameterDirection.Input),
                                                   new OracleParameter(":ProductionLineName",OracleDbType.NVarchar2,SProductEntity.ProductionLineName,ParameterDirection.Input),                                                   
                                                   new OracleParameter(":GoodsID",OracleDbType.Int32,SProductEntity.GoodsID,ParameterDirection.Input),
                                                   new OracleParameter(":GoodsCode",OracleDbType.NVarchar2,SProductEntity.GoodsCode,ParameterDirection.Input),
                                                   new OracleParameter(":GoodsName",OracleDbType.NVarchar2,SProductEntity.GoodsName,ParameterDirection.Input),                                                   
                                                   new OracleParameter(":GroutingDailyID",OracleDbType.Int32,SProductEntity.GroutingDailyID,ParameterDirection.Input),
                                                   new OracleParameter(":GroutingDailyDetailID",OracleDbType.Int32,SProductEntity.GroutingDailyDetailID,ParameterDirection.Input),
                                                   new OracleParameter(":GroutingDate",OracleDbType.Date,SProductEntity.GroutingDate,ParameterDirection.Input),                                                   
                                                   new OracleParameter(":GroutingLineID",OracleDbType.Int32,SProductEntity.GroutingLineID,ParameterDirection.Input),
                                                   new OracleParameter(":GroutingLineCode",OracleDbType.NVarchar2,SProductEntity.GroutingLineCode,ParameterDirection.Input),
                                                   new OracleParameter(":GroutingLineName",OracleDbType.NVarchar2,SProductEntity.GroutingLineName,ParameterDirection.Input),
                                                   new OracleParameter(":GMouldTypeID",OracleDbType.Int32,SProductEntity.GMouldTypeID,ParameterDirection.Input),
                                                   new OracleParameter(":GroutingLineDetailID",OracleDbType.Int32,SProductEntity.GroutingLineDetailID,ParameterDirection.Input),                                                   
                                                   new OracleParameter(":GroutingMouldCode",OracleDbType.NVarchar2,SProductEntity.GroutingMouldCode,ParameterDirection.Input),
                                                   new OracleParameter(":MouldCode",OracleDbType.NVarchar2,SProductEntity.MouldCode,ParameterDirection.Input),
                                                   new OracleParameter(":GoodsLevelID",OracleDbType.Int32,SProductEntity.GoodsLevelID,ParameterDirection.Input),
                                                   new OracleParameter(":GoodsLevelTypeID",OracleDbType.Int32,SProductEntity.GoodsLevelTypeID,ParameterDirection.Input),
                                                   new OracleParameter(":ResponType",OracleDbType.Int32,Convert.ToInt32(SProductEntity.ResponType),ParameterDirection.Input),                                                   
                                                   new OracleParameter(":ScrapDate",OracleDbType.Date,SProductEntity.ScrapDate,ParameterDirection.Input),
                                                   new OracleParameter(":Rreason",OracleDbType.NVarchar2,SProductEntity.Rreason,ParameterDirection.Input),
                                                   new OracleParameter(":Remarks",OracleDbType.NVarchar2,SProductEntity.Remarks,ParameterDirection.Input), 
                                                   new OracleParameter(":AuditStatus",OracleDbType.Int32,SProductEntity.AuditStatus,ParameterDirection.Input),
                                                   new OracleParameter(":AccountID",OracleDbType.Int32,userInfo.AccountID,ParameterDirection.Input), 
                                                   new OracleParameter(":CreateUserID",OracleDbType.Int32,userInfo.UserID,ParameterDirection.Input), 
                                                   new OracleParameter(":UpdateUserID",OracleDbType.Int32,userInfo.UserID,ParameterDirection.Input),
                                                   new OracleParameter(":GroutingUserID",OracleDbType.Int32,SProductEntity.GroutingUserID,ParameterDirection.Input),
                                                   new OracleParameter(":GroutingUserCode",OracleDbType.NVarchar2,SProductEntity.GroutingUserCode,ParameterDirection.Input),
                                                   new OracleParameter(":GroutingNum",OracleDbType.Decimal,SProductEntity.GroutingNum,ParameterDirection.Input),
                                                   new OracleParameter(":IsPublicBody",OracleDbType.Int32,SProductEntity.IsPublicBody,ParameterDirection.Input),
                                                   new OracleParameter(":IsReFire",OracleDbType.Int32,SProductEntity.IsReFire,ParameterDirection.Input),
                                                   new OracleParameter(":ScrapFine",OracleDbType.Decimal,SProductEntity.ScrapFine,ParameterDirection.Input), 
                                                   new OracleParameter(":Auditor",OracleDbType.Int32,userInfo.UserID,ParameterDirection.Input), 
                                                   new OracleParameter(":AuditlDate",OracleDbType.Date,AuditlDate,ParameterDirection.Input),                                                   
                                                   new OracleParameter(":SpecialRepairflag",OracleDbType.Int32,SProductEntity.SpecialRepairflag==null?0:SProductEntity.SpecialRepairflag,ParameterDirection.Input),
                                                   new OracleParameter(":Procedureid",OracleDbType.Int32,iProcedureId,ParameterDirection.Input),
                                                   new OracleParameter(":ProcedureName",OracleDbType.Varchar2,sProcedureName,ParameterDirection.Input),
                                                   new OracleParameter(":ProcedureCode",OracleDbType.Varchar2,sProcedureCode,ParameterDirection.Input),
                                                   new OracleParameter(":logoid",OracleDbType.Int32,SProductEntity.LogoID,ParameterDirection.Input),
                                                   new OracleParameter(":ProductionDataID",OracleDbType.Int32,iInproductionID,ParameterDirection.Input)
                                                  };
                #endregion

                // A successful insert normally yields 1; a 0 here makes the method roll back
                // everything at the end and return 0.
                iCount = dbTran.ExecuteNonQuery(strBuilder.ToString(), ParamsScrapProduct);
                // AuditStatus 1 finalises the scrap: the piece is copied to the trash table and
                // removed from in-production. Every other status only changes the in-production
                // scrap flag.
                if (SProductEntity.AuditStatus == 1)
                {
                    int iaddCount4 = 0;
                    // Copies the in-production row as stored, except that the goods level and
                    // level type take the scrap entity's values and the create and update users
                    // become the current user. The copy must run before the delete below, which
                    // removes its source row.
                    string SQLTrash = @"insert into TP_PM_InProductionTrash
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
                                        logoid, ISREWORKFLAG, SEMICHECKID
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
                                        :GoodsLevelID,
                                        :GoodsLevelTypeID,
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
                                        ProcedureID,
                                        ProcedureTime,
                                        ProductionDataID,
                                        logoid, ISREWORKFLAG, SEMICHECKID
                                        from TP_PM_InProduction
                                        where barcode=:BarCode";
                    OracleParameter[] ParamsAdd2 = {
                                                  new OracleParameter(":CreateUserID",OracleDbType.Int32,userInfo.UserID,ParameterDirection.Input),
                                                  new OracleParameter(":UpdateUserID",OracleDbType.Int32,userInfo.UserID,ParameterDirection.Input),
                                                  new OracleParameter(":GoodsLevelID",OracleDbType.Int32,SProductEntity.GoodsLevelID,ParameterDirection.Input),
                                                  new OracleParameter(":GoodsLevelTypeID",OracleDbType.Int32,SProductEntity.GoodsLevelTypeID,ParameterDirection.Input),
                                                  new OracleParameter(":BarCode",OracleDbType.NVarchar2,SProductEntity.BarCode,ParameterDirection.Input)};
                    iaddCount4 = dbTran.ExecuteNonQuery(SQLTrash, ParamsAdd2);
                    // Runs before the delete, so it changes the flag on the row that is about to
                    // be removed.
                    if (SProductEntity.ProcedureID != null)
                    {
                        strBuilder.Clear();
                        strBuilder.Append("update  TP_PM_InProduction set inscrapflag='0' where BarCode=:BarCode");
                        iaddCount4 = dbTran.ExecuteNonQuery(strBuilder.ToString(), new OracleParameter[] { new OracleParameter(":BarCode", OracleDbType.NVarchar2, SProductEntity.BarCode, ParameterDirection.Input) });
                    }
                    strBuilder.Clear();
                    strBuilder.Append("Delete from TP_PM_InProduction where BarCode=:BarCode");
                    // iaddCount4 is overwritten with the delete's count, so the check below tests
                    // only whether the delete removed a row.
                    iaddCount4 = dbTran.ExecuteNonQuery(strBuilder.ToString(), new OracleParameter[] { new OracleParameter(":BarCode", OracleDbType.NVarchar2, SProductEntity.BarCode, ParameterDirection.Input) });
                    // When the delete removed no in-production row, the barcode's row in
                    // TP_PM_FinishedProduct is switched to ValueFlag 0 instead.
                    if (iaddCount4 == 0)
                    {
                        strBuilder.Clear();
                        strBuilder.Append("Update TP_PM_FinishedProduct set ValueFlag = 0 where BarCode=:BarCode");
                        iaddCount4 = dbTran.ExecuteNonQuery(strBuilder.ToString(), new OracleParameter[] { new OracleParameter(":BarCode", OracleDbType.NVarchar2, SProductEntity.BarCode, ParameterDirection.Input) });
                    }
                }
                else
                {
                    // Reached for AuditStatus 0 and for any value other than 1; the in-production
                    // row stays in place and only its scrap flag changes.
                    if (SProductEntity.ProcedureID != null)
                    {
                        strBuilder.Clear();
                        // Status 0 sets the flag to '1', which makes the check near the top return
                        // -7 for this barcode from then on; other statuses set it to '0'.
                        if (SProductEntity.AuditStatus == 0)
                        {
                            strBuilder.Append("update  TP_PM_InProduction set inscrapflag='1' where BarCode=:BarCode");
                        }
                        else
                        {
                            strBuilder.Append("update  TP_PM_InProduction set inscrapflag='0' where BarCode=:BarCode");
                        }
                        dbTran.ExecuteNonQuery(strBuilder.ToString(), new OracleParameter[] { new OracleParameter(":BarCode", OracleDbType.NVarchar2, SProductEntity.BarCode, ParameterDirection.Input) });
                    }
                }
                // Responsibility type 3 records a responsible procedure. RProcedureEntity must not
                // be null on this path, because its id is assigned and its fields are read
                // directly.
                if (Convert.ToInt32(SProductEntity.ResponType) == 3)
                {
                    #region 准备语句-插入TP_PM_ResponProcedure
                    // Same order as for the scrap row: the sequence value is fetched first, so the
                    // id is known before the row exists.
                    strBuilder.Clear();
                    strBuilder.Append("select SEQ_PM_ResponProcedure_ID.nextval from dual");
                    // The new id is written back to the entity, so the caller sees it and the
                    // responsible rows inserted below pick it up as their ResponProcedureID.
                    RProcedureEntity.ResponProcedureID = Convert.ToInt32(dbTran.GetSqlResultToStr(strBuilder.ToString(), null));
                    strBuilder.Clear();
                    strBuilder.Append("Insert into TP_PM_ResponProcedure");
                    strBuilder.Append("(ResponProcedureID,ScrapProductID,Barcode,ProductionDataID,ProductionLineID,");
                    strBuilder.Append("ProductionLineCode,ProductionLineName,");
                    strBuilder.Append("ProcedureID,ProcedureCode,ProcedureName,UserID,UserCode,UserName,Remarks,AccountID,");
                    strBuilder.Append("ValueFlag,CreateTime,CreateUserID,UpdateTime,UpdateUserID,OPTimeStamp)");
                    strBuilder.Append("Values(:ResponProcedureID,:ScrapProductID,:Barcode,:ProductionDataID,:ProductionLineID,");
                    strBuilder.Append(":ProductionLineCode,:ProductionLineName,");
                    strBuilder.Append(":ProcedureID,:ProcedureCode,:ProcedureName,:UserID,:UserCode,:UserName,:Remarks,");
                    strBuilder.Append(":AccountID,1,sysdate,:CreateUserID,sysdate,:UpdateUserID,systimestamp)");

                    // ScrapProductID links this row to the scrap row inserted above; the remaining
                    // values come from RProcedureEntity and the current user, not from the locked
                    // in-production row.
                    OracleParameter[] ParamsProcedure = {
                                                   new OracleParameter(":ResponProcedureID",OracleDbType.NVarchar2,RProcedureEntity.ResponProcedureID,ParameterDirection.Input),
                                                   new OracleParameter(":ScrapProductID",OracleDbType.Int32,iScrapProductID,ParameterDirection.Input),
                                                   new OracleParameter(":Barcode",OracleDbType.NVarchar2,RProcedureEntity.BarCode,ParameterDirection.Input),
                                                   new OracleParameter(":ProductionDataID",OracleDbType.NVarchar2,RProcedureEntity.ProductionDataID,ParameterDirection.Input),
                                                   new OracleParameter(":ProductionLineID",OracleDbType.NVarchar2,RProcedureEntity.ProductionLineID,ParameterDirection.Input),
                                                   new OracleParameter(":ProductionLineCode",OracleDbType.NVarchar2,RProcedureEntity.ProductionLineCode,ParameterDirection.Input),
                                                   new OracleParameter(":ProductionLineName",OracleDbType.NVarchar2,RProcedureEntity.ProductionLineName,ParameterDirection.Input),
                                                   new OracleParameter(":ProcedureID",OracleDbType.NVarchar2,RProcedureEntity.ProcedureID,ParameterDirection.Input),
                                                   new OracleParameter(":ProcedureCode",OracleDbType.NVarchar2,RProcedureEntity.ProcedureCode,ParameterDirection.Input),
                                                   new OracleParameter(":ProcedureName",OracleDbType.NVarchar2,RProcedureEntity.ProcedureName,ParameterDirection.Input),
                                                   new OracleParameter(":UserID",OracleDbType.NVarchar2,RProcedureEntity.UserID,ParameterDirection.Input),
                                                   new OracleParameter(":UserCode",OracleDbType.NVarchar2,RProcedureEntity.UserCode,ParameterDirection.Input),
                                                   new OracleParameter(":UserName",OracleDbType.NVarchar2,RProcedureEntity.UserName,ParameterDirection.Input),
                                                   new OracleParameter(":Remarks",OracleDbType.NVarchar2,RProcedureEntity.Remarks,ParameterDirection.Input),
                                                   new OracleParameter(":AccountID",OracleDbType.NVarchar2,userInfo.AccountID,ParameterDirection.Input), 
                                                   new OracleParameter(":CreateUserID",OracleDbType.NVarchar2,userInfo.UserID,ParameterDirection.Input), 
                                                   new OracleParameter(":UpdateUserID",OracleDbType.NVarchar2,userInfo.UserID,ParameterDirection.Input)
                                                  };
                    #endregion

                    iaddCount = dbTran.ExecuteNonQuery(strBuilder.ToString(), ParamsProcedure);

                    // Copies the procedure id of the row just inserted onto the scrap row. Only a
                    // scrap row whose SCRAPTYPE is 0, 2 or 3 changes, and the subquery matches on
                    // ScrapProductID, for which this call inserted one procedure row.
                    string sSql = "UPDATE TP_PM_SCRAPPRODUCT SP\n   SET (SP.RESPONPROCEDUREPROCEDUREID) =\n       (SELECT RP.PROCEDUREID\n          FROM TP_PM_RESPONPROCEDURE RP\n         WHERE RP.SCRAPPRODUCTID = SP.SCRAPPRODUCTID)\n WHERE SP.SCRAPTYPE IN (0, 2, 3)\n   AND SP.SCRAPPRODUCTID = :SCRAPPRODUCTID";

                    OracleParameter[] paramsScrap1 = {  
                                           new OracleParameter(":SCRAPPRODUCTID",OracleDbType.Int32, iScrapProductID, ParameterDirection.Input)
                                                    };

                    // Its count replaces the insert count in iaddCount; neither count affects the
                    // commit decision.
                    iaddCount = dbTran.ExecuteNonQuery(sSql, paramsScrap1);
                }

                // Every responsibility type except 1 records responsible persons, including type
                // 3, whose rows are then tied to the procedure row above.
                if (Convert.ToInt32(SProductEntity.ResponType) != 1)
                {
                    // The fine is split evenly and the division is not rounded here. Example: a
                    // ScrapFine of 90 with 3 responsibles gives 30 on each row, and 100 gives
                    // 33.333… on each. With an empty list the share stays 0 and the loop writes
                    // nothing.
                    decimal DScrapfine = default(decimal);

                    if (SResponsibleList.Count > 0)
                        DScrapfine = SProductEntity.ScrapFine / SResponsibleList.Count;
                    // Each responsible gets its own sequence value and its own insert inside the
                    // same transaction, so a failure on any row also rolls back the scrap row.
                    foreach (ScrapResponsibleEntity TempCheckResult in SResponsibleList)
                    {
                        #region 准备语句-插入TP_PM_ScrapResponsible
                        strBuilder.Clear();
                        strBuilder.Append("select SEQ_PM_ScrapResponsible_ID.nextval from dual");
                        // Each entity gets its new id written back, so after a successful save the
                        // caller's list holds the stored keys.
                        TempCheckResult.ResponsibleID = Convert.ToInt32(dbTran.GetSqlResultToStr(strBuilder.ToString(), null));
                        // iRPID takes whatever ResponProcedureID RProcedureEntity holds. For type
                        // 3 that is the id assigned above; for other types it is the value the
                        // caller supplied. It stays null when RProcedureEntity is null.
                        int? iRPID = null;
                        if (RProcedureEntity != null)
                        {
                            iRPID = RProcedureEntity.ResponProcedureID;
                        }
                        strBuilder.Clear();
                        strBuilder.Append("Insert into TP_PM_ScrapResponsible");
                        strBuilder.Append("(ResponsibleID,ScrapProductID,ResponType,ResponProcedureID,Barcode,StaffID,UserID,UserCode,UJobsID,SJobsID,");
                        strBuilder.Append("StaffStatus,AccountID,CreateTime,CreateUserID,");
                        strBuilder.Append("UpdateTime,UpdateUserID,OPTimeStamp,Scrapfine)");
                        strBuilder.Append("values(:ResponsibleID,:ScrapProductID,:ResponType,:ResponProcedureID,:Barcode,:StaffID,:UserID,:UserCode,:UJobsID,:SJobsID,");
                        strBuilder.Append(":StaffStatus,:AccountID,sysdate,:CreateUserID,");
                        strBuilder.Append("sysdate,:UpdateUserID,systimestamp,:Scrapfine)");

                        // ResponType is repeated from the scrap entity on every row, and each row
                        // carries the same equal share of the fine.
                        OracleParameter[] ParamsResponsible = {
                                                   new OracleParameter(":ResponsibleID",OracleDbType.Int32,TempCheckResult.ResponsibleID,ParameterDirection.Input),
                                                   new OracleParameter(":ScrapProductID",OracleDbType.Int32,iScrapProductID,ParameterDirection.Input),
                                                   new OracleParameter(":ResponType",OracleDbType.Int32,Convert.ToInt32(SProductEntity.ResponType),ParameterDirection.Input),                                                   
                                                   new OracleParameter(":ResponProcedureID",OracleDbType.NVarchar2,iRPID,ParameterDirection.Input), 
                                                   new OracleParameter(":Barcode",OracleDbType.NVarchar2,TempCheckResult.BarCode,ParameterDirection.Input),
                                                   new OracleParameter(":StaffID",OracleDbType.Int32,TempCheckResult.StaffID,ParameterDirection.Input),
                                                   new OracleParameter(":UserID",OracleDbType.Int32,TempCheckResult.UserID,ParameterDirection.Input),
                                                   new OracleParameter(":UserCode",OracleDbType.NVarchar2,TempCheckResult.UserCode,ParameterDirection.Input),
                                                   new OracleParameter(":UJobsID",OracleDbType.Int32,TempCheckResult.UJobsID,ParameterDirection.Input),
                                                   new OracleParameter(":SJobsID",OracleDbType.Int32,TempCheckResult.SJobsID,ParameterDirection.Input),
                                                   new OracleParameter(":StaffStatus",OracleDbType.Int32,TempCheckResult.StaffStatus,ParameterDirection.Input),
                                                   new OracleParameter(":AccountID",OracleDbType.Int32,userInfo.AccountID,ParameterDirection.Input), 
                                                   new OracleParameter(":CreateUserID",OracleDbType.Int32,userInfo.UserID,ParameterDirection.Input), 
                                                   new OracleParameter(":UpdateUserID",OracleDbType.Int32,userInfo.UserID,ParameterDirection.Input),
                                                   new OracleParameter(":Scrapfine",OracleDbType.Decimal,DScrapfine,ParameterDirection.Input)
                                                  };
                        #endregion

                        // iaddCount2 accumulates the inserted row count over all responsibles.
                        iaddCount2 = iaddCount2 + dbTran.ExecuteNonQuery(strBuilder.ToString(), ParamsResponsible);
                    }

                    // The subquery gives at most one row: the user of the first responsible row
                    // written (lowest ResponsibleID), even when several different users are
                    // responsible.
                    // With an empty list the subquery gives no row and both columns are set to
                    // null. Rows whose SCRAPTYPE is outside 0, 2 and 3 are left as they are.
                    string sSql1 = "UPDATE TP_PM_SCRAPPRODUCT SP\n   SET (SP.RESPONSIBLEUSERID, SP.RESPONSIBLEUSERCODE) =\n       (SELECT SR.USERID, SR.USERCODE\n          FROM TP_PM_SCRAPRESPONSIBLE SR\n         WHERE SR.RESPONSIBLEID = (SELECT MIN(R.RESPONSIBLEID) FROM TP_PM_SCRAPRESPONSIBLE R WHERE R.SCRAPPRODUCTID = SP.SCRAPPRODUCTID))\n WHERE SP.SCRAPTYPE IN (0, 2, 3)\n   AND SP.SCRAPPRODUCTID = :SCRAPPRODUCTID";

                    // Bound to the scrap id taken from the sequence at the start, so only the row
                    // inserted in this call is updated.
                    OracleParameter[] paramsScrap1 = {  
                                           new OracleParameter(":SCRAPPRODUCTID",OracleDbType.Int32, iScrapProductID, ParameterDirection.Input)
                                                    };

                    iaddCount = dbTran.ExecuteNonQuery(sSql1, paramsScrap1);
                }

                // Only the scrap insert count decides the outcome; the row counts of the later
                // statements never trigger a rollback.
                if (iCount == 0)
                {
                    // Rollback also undoes the row lock and any trash copy, delete or flag update
                    // done above, since they all ran in this transaction.
                    dbTran.Rollback();
                    dbTran.Disconnect();
                }
                else
                {
                    // Commit makes every write visible at once and releases the row lock taken by
                    // the select.
                    dbTran.Commit();
                    dbTran.Disconnect();
                }
              }
            catch (Exception ex)
            {
                // Rollback runs only while the connection still reports Open; the caught exception
                // is then rethrown to the caller.
                if (dbTran.ConnState == ConnectionState.Open)
                {
                    dbTran.Rollback();
                    dbTran.Disconnect();
                }

                throw ex;
            }
            finally
            {
                // Also runs after the early -7 returns and closes the connection those paths leave
                // open. After a commit or rollback the state check skips a second Disconnect if
                // the connection no longer reports Open.
                if (dbTran.ConnState == ConnectionState.Open)
                    dbTran.Disconnect();
            }
            // Returns the number of scrap rows inserted, normally 1; 0 means the save was rolled
            // back. The -7 rejections return directly from inside the try.
            return iCount;
        }
        #endregion
    }
}
