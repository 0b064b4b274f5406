/*
 * Edits one defective-product record inside a single Oracle transaction and brings the tables that
 * depend on it into line. UpdateScrapProduct first rewrites the TP_PM_ScrapProduct row and its
 * audit fields, then either moves the barcode's in-production row into TP_PM_InProductionTrash
 * (AuditStatus 1) or only resets its inscrapflag. It then deletes the old responsible-person rows,
 * updates, inserts or deletes the responsible-procedure row depending on ResponType, and inserts
 * the new responsible rows. Last, it copies the procedure and the first responsible user back onto
 * the scrap row, and everything commits only when the first update touched a row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Transactions;
using System.Data;
using Oracle.DataAccess.Client;

using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.Service.CommonModuleLogic;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    /// <summary>
    ///  生产管理数据处理类
    /// </summary>
    public partial class PMModuleLogicDAL
    {
        #region 不良品录入

        #region 修改不良品信息
        /// <summary>
        /// 修改不良品信息
        /// </summary>
        /// <param name="UpdateSProductEntity">不良品信息实体</param>
        /// <param name="UpdateRProcedureEntity">返工工序实体</param>
        /// <param name="UpdateSResponsibleList">责任人实体集合</param>
        /// <param name="userInfo">当前用户实体</param>
        /// <returns></returns>
        public static int UpdateScrapProduct(ScrapProductEntity UpdateSProductEntity, ResponProcedureEntity UpdateRProcedureEntity, List<ScrapResponsibleEntity> UpdateSResponsibleList, List<ScrapResponsibleEntity> YSResponsibleList, SUserInfo userInfo)
        {
            // Rows changed by the main TP_PM_ScrapProduct update; this count alone decides commit
            // or rollback at the end and is what the method returns.
            int iResult = 0;

            // Rows written to TP_PM_ResponProcedure by whichever update, insert or delete branch
            // runs.
            int iResProResult = 0;

            // Rows changed by the two closing updates that copy procedure and user data onto the
            // scrap row.
            int iResProcResult = 0;

            // Running total of responsible rows deleted and then inserted.
            int iResResult = 0;

            // 创建数据库连接对象
            IDBTransaction iDBTransaction = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);

            // Every statement below runs on this one transaction, so an exception anywhere rolls
            // back all earlier writes in the catch block.
            try
            {
                //打开数据库连接
                iDBTransaction.Connect();

                // One builder is cleared and reused for most statements; each statement must be
                // fully built and run before the next Clear.
                StringBuilder sbSql = new StringBuilder();

                //数据库修改不良品信息表
                sbSql.Clear();
                // Updates the scrap record; the optional audit parts are appended below, before
                // the WHERE clause.
                sbSql.Append("update TP_PM_ScrapProduct");
                // ScrapDate is bound as the text of its ToString(), so that text must fit this
                // mask or to_date raises an error.
                sbSql.Append(" set ScrapDate=to_date(:ScrapDate,'yyyy-mm-dd hh24:mi:ss'),");
                sbSql.Append(" Rreason=:Rreason,");
                sbSql.Append(" Remarks=:Remarks,");
                sbSql.Append(" ResponType=:ResponType,");
                sbSql.Append(" UpdateUserID=:UpdateUserID,");
                sbSql.Append(" ScrapFine=:ScrapFine");

                // AuditStatus is nullable; when it is null the column is left as it is. Its value
                // is written into the SQL text rather than bound.
                if (UpdateSProductEntity.AuditStatus != null)
                {
                    sbSql.Append(" ," + "AuditStatus=" + UpdateSProductEntity.AuditStatus);
                }
                // A null AuditStatus fails this test and takes the else branch, so the audit date
                // and auditor are stamped even though the status column is unchanged.
                if (UpdateSProductEntity.AuditStatus == 0)
                {
                    // Status 0 clears both audit columns.
                    sbSql.Append(" ,AuditDate=null,Auditor=null");
                }
                else
                {
                    object object1 = System.DBNull.Value;

                    // The audit date comes from a database function for the user's account, not
                    // from the client clock.
                    String sql1 = "select FUN_CMN_GetAccountDate(:accountId) From DUAL";
                    OracleParameter[] oracleParameters1 = { 
                                                            new OracleParameter(":accountId",userInfo.AccountID) };

                    // Runs as a scalar query on the already open transaction and returns the
                    // single account date value.
                    object object2 = iDBTransaction.GetSqlResultToObj(sql1, oracleParameters1);

                    // A missing date aborts the whole edit: the exception reaches the catch block,
                    // which rolls back.
                    if (object2 == null || object2 == System.DBNull.Value)
                    {
                        throw new Exception("SystemDateTimeError");
                    }

                    object1 = Convert.ToDateTime(object2);

                    // The date text has its slashes changed to dashes so it fits the to_date mask;
                    // its parts must still come in year, month, day order for the mask to accept
                    // it. The auditor is the current user's ID, also written into the text.
                    sbSql.Append(string.Format(" ,AuditDate=to_date('{0}','yyyy-mm-dd hh24:mi:ss'),Auditor={1}", object1.ToString().Replace("/", "-"), userInfo.UserID));
                }

                // The ID filter is appended last so it follows whichever optional SET parts were
                // added.
                sbSql.Append(" where ScrapProductID=:ScrapProductID");

                // Each named placeholder gets one parameter here; the optional audit parts need
                // none because their values are already in the SQL text.
                OracleParameter[] oracleParameters ={new OracleParameter(":ScrapDate",OracleDbType.Varchar2,UpdateSProductEntity.ScrapDate.ToString(),ParameterDirection.Input),
                                                     new OracleParameter(":Rreason",OracleDbType.Varchar2,UpdateSProductEntity.Rreason,ParameterDirection.Input),                                                    
                                                     new OracleParameter(":Remarks",OracleDbType.Varchar2,UpdateSProductEntity.Remarks,ParameterDirection.Input),
                                                     new OracleParameter(":ResponType",OracleDbType.Char,UpdateSProductEntity.ResponType,ParameterDirection.Input),                                                     
                                                     new OracleParameter(":UpdateUserID",OracleDbType.Char,userInfo.UserID,ParameterDirection.Input),
                                                     new OracleParameter(":ScrapProductID",OracleDbType.Varchar2,UpdateSProductEntity.ScrapProductID,ParameterDirection.Input),
                                                     new OracleParameter(":ScrapFine",OracleDbType.Decimal,UpdateSProductEntity.ScrapFine,ParameterDirection.Input)};
                // Usually 1; it is 0 when no row has this ScrapProductID, which later causes
                // everything done here to be rolled back.
                iResult = iDBTransaction.ExecuteNonQuery(sbSql.ToString(), oracleParameters);
                // Status 1 takes the product out of production; any other value, null included,
                // only changes its inscrapflag in the else branch.
                if (UpdateSProductEntity.AuditStatus == 1)
                {
                    //数据库增加报废物资表          
                    int iXResult = 0;
                    StringBuilder SbSql = new StringBuilder();
                    // Copies the barcode's TP_PM_InProduction row into the trash table and
                    // replaces only the goods level, goods level type and the create and update
                    // users with the values bound below. It must run before the delete further
                    // down, because it reads the row that the delete removes. If the barcode is
                    // not in production, nothing is copied.
                    String xsql = @"insert into TP_PM_InProductionTrash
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

                    // The new grade fields come from the edited scrap entity and both user columns
                    // from the current session.
                    OracleParameter[] xsqlParameters ={
                                                     new OracleParameter(":CreateUserID",OracleDbType.Char,userInfo.UserID,ParameterDirection.Input),
                                                     new OracleParameter(":UpdateUserID",OracleDbType.Char,userInfo.UserID,ParameterDirection.Input),
                                                     new OracleParameter(":GoodsLevelID",OracleDbType.Char,UpdateSProductEntity.GoodsLevelID,ParameterDirection.Input),
                                                     new OracleParameter(":GoodsLevelTypeID",OracleDbType.Char,UpdateSProductEntity.GoodsLevelTypeID,ParameterDirection.Input),
                                                     new OracleParameter(":BarCode",OracleDbType.Varchar2,UpdateSProductEntity.BarCode,ParameterDirection.Input)};

                    iXResult = iDBTransaction.ExecuteNonQuery(xsql, xsqlParameters);

                    // The flag is reset before the delete only when the scrap entity names a
                    // procedure.
                    if (UpdateSProductEntity.ProcedureID != null)
                    {
                        SbSql.Clear();
                        SbSql.Append("update  TP_PM_InProduction set inscrapflag='0' where BarCode=:BarCode");
                        iXResult = iDBTransaction.ExecuteNonQuery(SbSql.ToString(), new OracleParameter[] { new OracleParameter(":BarCode", OracleDbType.Varchar2, UpdateSProductEntity.BarCode, ParameterDirection.Input) });
                    }

                    // Removes the product from the in-production table; the affected-row count
                    // decides the next step.
                    SbSql.Clear();
                    SbSql.Append("Delete from TP_PM_InProduction where BarCode=:BarCode");
                    iXResult = iDBTransaction.ExecuteNonQuery(SbSql.ToString(), new OracleParameter[] { new OracleParameter(":BarCode", OracleDbType.Varchar2, UpdateSProductEntity.BarCode, ParameterDirection.Input) });

                    // Zero rows deleted means the barcode was not in production, so the
                    // finished-product row with that barcode gets ValueFlag 0 instead.
                    if (iXResult == 0)
                    {
                        SbSql.Clear();
                        SbSql.Append("Update TP_PM_FinishedProduct set ValueFlag = 0 where BarCode=:BarCode");
                        iXResult = iDBTransaction.ExecuteNonQuery(SbSql.ToString(), new OracleParameter[] { new OracleParameter(":BarCode", OracleDbType.Varchar2, UpdateSProductEntity.BarCode, ParameterDirection.Input) });
                    }
                }
                else
                {
                    //修改反工品标志
                    sbSql.Clear();
                    // Status 0 sets inscrapflag to '1'; every other status apart from 1, null
                    // included, sets it to '0'.
                    if (UpdateSProductEntity.AuditStatus == 0)
                    {
                        sbSql.Append("update  TP_PM_InProduction set inscrapflag='1' where BarCode=:BarCode");
                    }
                    else
                    {
                        sbSql.Append("update  TP_PM_InProduction set inscrapflag='0' where BarCode=:BarCode");
                    }
                    // The row count is not checked; a barcode missing from production changes
                    // nothing here.
                    iDBTransaction.ExecuteNonQuery(sbSql.ToString(), new OracleParameter[] { new OracleParameter(":BarCode", OracleDbType.Varchar2, UpdateSProductEntity.BarCode, ParameterDirection.Input) });

                }

                //数据库修改不良品责任人表
                foreach (ScrapResponsibleEntity scrapResponsibleEntity in YSResponsibleList)
                {
                    // Old responsible rows from YSResponsibleList are deleted by ResponsibleID
                    // before the new ones are inserted below, so a person in both lists ends up
                    // with a new row and a new ID. An empty list deletes nothing.
                    sbSql.Clear();
                    sbSql.Append("delete from TP_PM_ScrapResponsible");
                    sbSql.Append(" where ResponsibleID=:ResponsibleID ");
                    OracleParameter[] oracleParameters3 ={new OracleParameter(":ResponsibleID",OracleDbType.Char,scrapResponsibleEntity.ResponsibleID,ParameterDirection.Input)};
                    iResResult += iDBTransaction.ExecuteNonQuery(sbSql.ToString(), oracleParameters3);
                }
                // Only ResponType 3 writes a responsible-procedure row; with a null
                // UpdateRProcedureEntity this branch does nothing.
                if (Convert.ToInt32(UpdateSProductEntity.ResponType) == 3)
                {
                    if (UpdateRProcedureEntity != null)
                    {
                        // A present ResponProcedureID means the row already exists and is updated
                        // in place; otherwise a new row is inserted.
                        if (UpdateRProcedureEntity.ResponProcedureID != null)
                        {
                            //修改责任工序表
                            sbSql.Clear();
                            // Overwrites the procedure and responsible-user fields; the scrap
                            // link, barcode and production line data stay as first inserted.
                            sbSql.Append("update TP_PM_ResponProcedure");
                            sbSql.Append(" set ProcedureID=:ProcedureID,");
                            sbSql.Append(" ProcedureCode=:ProcedureCode,");
                            sbSql.Append(" ProcedureName=:ProcedureName,");
                            sbSql.Append(" UserID=:UserID,");
                            sbSql.Append(" UserCode=:UserCode,");
                            sbSql.Append(" UserName=:UserName,");
                            sbSql.Append(" UpdateUserID=:UpdateUserID");
                            sbSql.Append(" where ResponProcedureID=:ResponProcedureID");
                            OracleParameter[] oracleParameters4 ={new OracleParameter(":ProcedureID",OracleDbType.Varchar2,UpdateRProcedureEntity.ProcedureID,ParameterDirection.Input),
                                                     new OracleParameter(":ProcedureCode",OracleDbType.Varchar2,UpdateRProcedureEntity.ProcedureCode,ParameterDirection.Input),
                                                     new OracleParameter(":ProcedureName",OracleDbType.Varchar2,UpdateRProcedureEntity.ProcedureName,ParameterDirection.Input),
                                                     new OracleParameter(":UserID",OracleDbType.Varchar2,UpdateRProcedureEntity.UserID,ParameterDirection.Input),
                                                     new OracleParameter(":UserCode",OracleDbType.Varchar2,UpdateRProcedureEntity.UserCode,ParameterDirection.Input),
                                                     new OracleParameter(":UserName",OracleDbType.Varchar2,UpdateRProcedureEntity.UserName,ParameterDirection.Input),
                                                     new OracleParameter(":UpdateUserID",OracleDbType.Varchar2,userInfo.UserID,ParameterDirection.Input),
                                                     new OracleParameter(":ResponProcedureID",OracleDbType.Char,UpdateRProcedureEntity.ResponProcedureID,ParameterDirection.Input)};
                            iResProResult = iDBTransaction.ExecuteNonQuery(sbSql.ToString(), oracleParameters4);
                        }
                        else
                        {
                            //新增责任工序表
                            sbSql.Clear();
                            // Takes the next sequence value as the new key.
                            sbSql.Append("select SEQ_PM_ResponProcedure_ID.nextval from dual");
                            // The key is written back onto the entity so the responsible rows
                            // inserted later can point at this procedure row; this insert must
                            // therefore run before them.
                            UpdateRProcedureEntity.ResponProcedureID = Convert.ToInt32(iDBTransaction.GetSqlResultToStr(sbSql.ToString(), null));

                            sbSql.Clear();
                            sbSql.Append("Insert into TP_PM_ResponProcedure");
                            sbSql.Append("(ResponProcedureID,ScrapProductID,Barcode,ProductionDataID,ProductionLineID,");
                            sbSql.Append("ProductionLineCode,ProductionLineName,");
                            sbSql.Append("ProcedureID,ProcedureCode,ProcedureName,UserID,UserCode,UserName,Remarks,AccountID,");
                            sbSql.Append("ValueFlag,CreateTime,CreateUserID,UpdateTime,UpdateUserID,OPTimeStamp)");
                            sbSql.Append("Values(:ResponProcedureID,:ScrapProductID,:Barcode,:ProductionDataID,:ProductionLineID,");
                            sbSql.Append(":ProductionLineCode,:ProductionLineName,");
                            sbSql.Append(":ProcedureID,:ProcedureCode,:ProcedureName,:UserID,:UserCode,:UserName,:Remarks,");
                            // ValueFlag is set to 1 and all time columns come from the database
                            // clock.
                            sbSql.Append(":AccountID,1,sysdate,:CreateUserID,sysdate,:UpdateUserID,systimestamp)");
                            OracleParameter[] oracleParameters5 ={new OracleParameter(":ResponProcedureID",OracleDbType.Varchar2,UpdateRProcedureEntity.ResponProcedureID,ParameterDirection.Input),
                                                     new OracleParameter(":ScrapProductID",OracleDbType.Char,UpdateSProductEntity.ScrapProductID,ParameterDirection.Input),
                                                     new OracleParameter(":Barcode",OracleDbType.Varchar2,UpdateRProcedureEntity.BarCode,ParameterDirection.Input),
                                                     new OracleParameter(":ProductionDataID",OracleDbType.Varchar2,UpdateRProcedureEntity.ProductionDataID,ParameterDirection.Input),
                                                     new OracleParameter(":ProductionLineID",OracleDbType.Varchar2,UpdateRProcedureEntity.ProductionLineID,ParameterDirection.Input),
                                                     new OracleParameter(":ProductionLineCode",OracleDbType.Varchar2,UpdateRProcedureEntity.ProductionLineCode,ParameterDirection.Input),
                                                     new OracleParameter(":ProductionLineName",OracleDbType.Varchar2,UpdateRProcedureEntity.ProductionLineName,ParameterDirection.Input),
                                                     new OracleParameter(":ProcedureID",OracleDbType.Varchar2,UpdateRProcedureEntity.ProcedureID,ParameterDirection.Input),
                                                     new OracleParameter(":ProcedureCode",OracleDbType.Varchar2,UpdateRProcedureEntity.ProcedureCode,ParameterDirection.Input),
                                                     new OracleParameter(":ProcedureName",OracleDbType.Varchar2,UpdateRProcedureEntity.ProcedureName,ParameterDirection.Input),
                                                     new OracleParameter(":UserID",OracleDbType.Varchar2,UpdateRProcedureEntity.UserID,ParameterDirection.Input),
                                                     new OracleParameter(":UserCode",OracleDbType.Varchar2,UpdateRProcedureEntity.UserCode,ParameterDirection.Input),
                                                     new OracleParameter(":UserName",OracleDbType.Varchar2,UpdateRProcedureEntity.UserName,ParameterDirection.Input),
                                                     new OracleParameter(":Remarks",OracleDbType.Varchar2,UpdateRProcedureEntity.Remarks,ParameterDirection.Input),
                                                     new OracleParameter(":AccountID",OracleDbType.Varchar2,userInfo.AccountID,ParameterDirection.Input),
                                                     new OracleParameter(":CreateUserID",OracleDbType.Varchar2,userInfo.UserID,ParameterDirection.Input),
                                                     new OracleParameter(":UpdateUserID",OracleDbType.Varchar2,userInfo.UserID,ParameterDirection.Input)};
                            iResProResult = iDBTransaction.ExecuteNonQuery(sbSql.ToString(), oracleParameters5);
                        }
                    }
                }
                else
                {
                    // For any other ResponType, an existing procedure row is deleted only when the
                    // entity's ValueFlag is 0; otherwise it is left as it is.
                    if (UpdateRProcedureEntity != null)
                    {
                        //删除责任工序表
                        if (UpdateRProcedureEntity.ValueFlag == 0)
                        {
                            // Removes the row by its ID; a null ID matches no row and deletes
                            // nothing.
                            sbSql.Clear();
                            sbSql.Append("Delete from TP_PM_ResponProcedure");
                            sbSql.Append(" where ResponProcedureID=:ResponProcedureID");
                            OracleParameter[] oracleParameters6 ={new OracleParameter(":ResponProcedureID",OracleDbType.Char,UpdateRProcedureEntity.ResponProcedureID,ParameterDirection.Input)};
                            iResProResult = iDBTransaction.ExecuteNonQuery(sbSql.ToString(), oracleParameters6);
                        }
                    }
                }
                // ResponType 1 inserts no responsible rows at all, although the old ones were
                // already deleted above.
                if (Convert.ToInt32(UpdateSProductEntity.ResponType) != 1)
                {
                    // Each new responsible row gets an equal share of the fine.
                    Decimal ScrapFine = 0;
                    if (UpdateSResponsibleList.Count > 0)
                    {
                        // Decimal division without rounding: a fine of 100 over 3 people gives
                        // 33.333… per row, and the column's scale decides what is stored. The
                        // count check avoids dividing by zero for an empty list, which inserts
                        // nothing anyway.
                        ScrapFine = UpdateSProductEntity.ScrapFine / (Decimal)UpdateSResponsibleList.Count;
                    }
                    foreach (ScrapResponsibleEntity scrapResponsibleEntity in UpdateSResponsibleList)
                    {
                        sbSql.Clear();
                        sbSql.Append("select SEQ_PM_ScrapResponsible_ID.nextval from dual");
                        // Each new key is written into the caller's entity before the insert, so
                        // after the call the list holds the new IDs.
                        scrapResponsibleEntity.ResponsibleID = Convert.ToInt32(iDBTransaction.GetSqlResultToStr(sbSql.ToString(), null));


                        // The row links to the procedure row only when an entity is given and its
                        // ValueFlag is non-zero; a ValueFlag of 0, the same flag that triggers the
                        // delete above for other ResponTypes, leaves the column null.
                        int? iResponProcedureID = null;
                        if (UpdateRProcedureEntity != null)
                        {
                            if (UpdateRProcedureEntity.ValueFlag != 0)
                            {
                                iResponProcedureID = UpdateRProcedureEntity.ResponProcedureID;
                            }
                        }
                        // ScrapProductID and ResponType come from the scrap entity, so every new
                        // row belongs to the record being edited; the barcode and staff data come
                        // from each list entry.
                        sbSql.Clear();
                        sbSql.Append("Insert into TP_PM_ScrapResponsible");
                        sbSql.Append("(ResponsibleID,ResponType,ResponProcedureID,Barcode,ScrapProductID,StaffID,UserID,UserCode,UJobsID,SJobsID,");
                        sbSql.Append("StaffStatus,AccountID,CreateTime,CreateUserID,");
                        sbSql.Append("UpdateTime,UpdateUserID,OPTimeStamp,Scrapfine)");
                        sbSql.Append("values(:ResponsibleID,:ResponType,:ResponProcedureID,:Barcode,:ScrapProductID,:StaffID,:UserID,:UserCode,:UJobsID,:SJobsID,");
                        sbSql.Append(":StaffStatus,:AccountID,sysdate,:CreateUserID,");
                        sbSql.Append("sysdate,:UpdateUserID,systimestamp,:Scrapfine)");
                        OracleParameter[] oracleParameters2 ={new OracleParameter(":ResponsibleID",OracleDbType.Char,scrapResponsibleEntity.ResponsibleID,ParameterDirection.Input),
                                                     new OracleParameter(":ResponType",OracleDbType.Char,Convert.ToInt32(UpdateSProductEntity.ResponType),ParameterDirection.Input),
                                                     new OracleParameter(":ResponProcedureID",OracleDbType.Varchar2,iResponProcedureID,ParameterDirection.Input),
                                                     new OracleParameter(":Barcode",OracleDbType.Varchar2,scrapResponsibleEntity.BarCode,ParameterDirection.Input),
                                                     new OracleParameter(":ScrapProductID",OracleDbType.Char,UpdateSProductEntity.ScrapProductID,ParameterDirection.Input),
                                                     new OracleParameter(":StaffID",OracleDbType.Char,scrapResponsibleEntity.StaffID,ParameterDirection.Input),
                                                     new OracleParameter(":UserID",OracleDbType.Char,scrapResponsibleEntity.UserID,ParameterDirection.Input),
                                                     new OracleParameter(":UserCode",OracleDbType.Varchar2,scrapResponsibleEntity.UserCode,ParameterDirection.Input),
                                                     new OracleParameter(":UJobsID",OracleDbType.Char,scrapResponsibleEntity.UJobsID,ParameterDirection.Input),
                                                     new OracleParameter(":SJobsID",OracleDbType.Char,scrapResponsibleEntity.SJobsID,ParameterDirection.Input),
                                                     new OracleParameter(":StaffStatus",OracleDbType.Char,scrapResponsibleEntity.StaffStatus,ParameterDirection.Input),
                                                     new OracleParameter(":AccountID",OracleDbType.Char,userInfo.AccountID,ParameterDirection.Input),
                                                     new OracleParameter(":CreateUserID",OracleDbType.Char,userInfo.UserID,ParameterDirection.Input),
                                                     new OracleParameter(":UpdateUserID",OracleDbType.Char,userInfo.UserID,ParameterDirection.Input),
                                                     new OracleParameter(":Scrapfine",OracleDbType.Decimal,ScrapFine,ParameterDirection.Input)};
                        iResResult += iDBTransaction.ExecuteNonQuery(sbSql.ToString(), oracleParameters2);
                    }
                }

                // Copies the ProcedureID of this scrap product's responsible-procedure row onto
                // the scrap row, but only when its ScrapType is 0, 2 or 3. With no procedure row
                // the column becomes null; with more than one, Oracle raises an error for the
                // single-row subquery and the catch block rolls back. It runs after the procedure
                // update, insert or delete above so it sees their result.
                String sSql = @"UPDATE TP_PM_SCRAPPRODUCT SP
   SET (SP.RESPONPROCEDUREPROCEDUREID) =
       (SELECT RP.PROCEDUREID
          FROM TP_PM_RESPONPROCEDURE RP
         WHERE RP.SCRAPPRODUCTID = SP.SCRAPPRODUCTID)
 WHERE SP.SCRAPTYPE IN (0, 2, 3)
   AND SP.SCRAPPRODUCTID = :SCRAPPRODUCTID";
                OracleParameter[] OracleParameter1 = { new OracleParameter(":SCRAPPRODUCTID", OracleDbType.Char, UpdateSProductEntity.ScrapProductID, ParameterDirection.Input) };
                iResProcResult = iDBTransaction.ExecuteNonQuery(sSql, OracleParameter1);

                // The subquery gives at most one row: the user of the first responsible row
                // written (lowest ResponsibleID), even when several different users are
                // responsible. With no responsible rows, both columns are set to null. It runs
                // after the deletes and inserts above, so it reads this transaction's own changes.
                sSql = @"UPDATE TP_PM_SCRAPPRODUCT SP
   SET (SP.RESPONSIBLEUSERID, SP.RESPONSIBLEUSERCODE) =
       (SELECT SR.USERID, SR.USERCODE
          FROM TP_PM_SCRAPRESPONSIBLE SR
         WHERE SR.RESPONSIBLEID = (SELECT MIN(R.RESPONSIBLEID) FROM TP_PM_SCRAPRESPONSIBLE R WHERE R.SCRAPPRODUCTID = SP.SCRAPPRODUCTID))
 WHERE SP.SCRAPTYPE IN (0, 2, 3)
   AND SP.SCRAPPRODUCTID = :SCRAPPRODUCTID";

                OracleParameter[] OracleParameter2 = { new OracleParameter(":SCRAPPRODUCTID", OracleDbType.Char, UpdateSProductEntity.ScrapProductID, ParameterDirection.Input) };
                iResProcResult = iDBTransaction.ExecuteNonQuery(sSql, OracleParameter2);

                // Commit depends only on the main update: zero rows there also undoes the trash
                // copy, the deletes and the inserts, and the method returns 0. The counts of the
                // other statements play no part.
                if (iResult == 0)
                {
                    iDBTransaction.Rollback();
                    iDBTransaction.Disconnect();
                }
                else
                {
                    iDBTransaction.Commit();
                    iDBTransaction.Disconnect();
                }
            }
            catch (Exception ex)
            {
                // Rollback is attempted only on an open connection, since Connect itself may be
                // the call that failed.
                if (iDBTransaction.ConnState == ConnectionState.Open)
                {
                    iDBTransaction.Rollback();
                    iDBTransaction.Disconnect();
                }
                // The exception is passed on to the caller once the rollback is done.
                throw ex;
            }
            finally
            {
                // Both normal paths already disconnect, so this only closes a connection that is
                // still open.
                if (iDBTransaction.ConnState == ConnectionState.Open)
                    iDBTransaction.Disconnect();
            }
            // Returns the main update's row count, normally 1 after a commit or 0 after the
            // rollback above; errors come out as exceptions, not as a return value.
            return iResult;
        }
        #endregion
        #endregion

    }
}
