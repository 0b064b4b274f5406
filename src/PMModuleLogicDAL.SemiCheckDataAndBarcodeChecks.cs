/*
 * Checks a barcode's production state and writes or voids half-inspection (semi-check) records,
 * all inside a transaction the caller passes in as IDBTransaction. The three Check methods read
 * the barcode's row with select ... for update, which also locks that row until the caller's
 * transaction ends. Each returns null when the barcode may proceed, or a message giving the reason
 * it may not. The three Add methods copy one in-production or recycle-bin row into tp_pm_semicheck
 * with insert ... select, adding inspector and user fields from the entity and session.
 * SetSemiCheckDataValueFlag voids a record together with its defect and responsible rows, and
 * AddSemiCheckDefect inserts one defect plus its responsible people under a sequence-generated ID.
 */
using System;
using System.Data;
using System.Linq;
using Oracle.DataAccess.Client;
using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    /// <summary>
    /// 产品管理模块业务逻辑处理层
    /// </summary>
    public partial class PMModuleLogicDAL
    {
        /// <summary>
        /// 窑车移动类型为新上车时的半检信息是否作废的条码有效性检查
        /// </summary>
        /// <param name="oracleTrConn"></param>
        /// <param name="barcode"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        private static string CheckBarcodeByNew(IDBTransaction oracleTrConn, string barcode, SUserInfo sUserInfo)
        {
            // Returns null when the barcode is in production and free to go onto a kiln car as
            // new. Otherwise it returns the first failing reason in this order: scrap pending
            // approval, already on a kiln car, in rework (IsReworkFlag 1), in repair (IsReworkFlag
            // 2), or not in production at all.
            try
            {
                OracleParameter[] parameters = new OracleParameter[]{
                    new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input)};

                // The for update clause locks the matching TP_PM_InProduction row inside the
                // caller's transaction. A concurrent operation on the same barcode then waits
                // until this transaction commits or rolls back, so the flags checked below stay as
                // read for the writes that follow.
                string strSql = @"
                            select InScrapFlag,
                                    KilnCarID,
                                    KilnCarName,
                                    IsReworkFlag,
                                    SemiCheckID from TP_PM_InProduction where barcode=:barcode for update
                            ";
                // Only the first row of the first table is examined. Tables[0] is indexed before
                // the row count is tested, so a non-null result must contain at least one table.
                DataSet dsTmp = oracleTrConn.GetSqlResultToDs(strSql, parameters);
                if (dsTmp != null && dsTmp.Tables[0].Rows.Count > 0)
                {
                    // Flags are compared as strings through ToString, so a database NULL reads as
                    // an empty string and passes each flag test; for example, InScrapFlag NULL
                    // gives "", which is not "1".
                    if (dsTmp.Tables[0].Rows[0]["InScrapFlag"].ToString() == "1")
                    {
                        return "条码[" + barcode + "]已经报损待审批";
                    }
                    // A non-empty KilnCarID means the piece already sits on a kiln car. The
                    // message names that car by KilnCarName, which reads as empty if the name
                    // column is NULL.
                    if (!string.IsNullOrEmpty(dsTmp.Tables[0].Rows[0]["KilnCarID"].ToString()))
                    {
                        return "条码[" + barcode + "]已经在窑车[" + dsTmp.Tables[0].Rows[0]["KilnCarName"].ToString() + "]";
                    }
                    // IsReworkFlag values 1 and 2 are both rejected here, while any other value,
                    // such as 0 or NULL, lets the barcode through.
                    if (dsTmp.Tables[0].Rows[0]["IsReworkFlag"].ToString() == "1")
                    {
                        return "条码[" + barcode + "]已经半检返工中";
                    }
                    if (dsTmp.Tables[0].Rows[0]["IsReworkFlag"].ToString() == "2")
                    {
                        return "条码[" + barcode + "]已经半检返修中";
                    }
                }
                else
                {
                    // No row, or a null DataSet, means the barcode has no TP_PM_InProduction row.
                    return "条码[" + barcode + "]不在在产流程";
                }
                // Null is the success signal; any non-null string is a rejection message for the
                // user.
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 窑车移动类型为半检维修的编辑操作时的半检信息是否作废的条码有效性检查
        /// </summary>
        /// <param name="oracleTrConn"></param>
        /// <param name="barcode"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        private static string CheckBarcodeByEditRework(IDBTransaction oracleTrConn, string barcode, SUserInfo sUserInfo)
        {
            // Runs the same query and takes the same lock as CheckBarcodeByNew, but the rework
            // rule is inverted. Editing a rework move requires IsReworkFlag to equal 1, so a
            // barcode that is in repair (2), unflagged (0) or NULL is refused.
            try
            {
                OracleParameter[] parameters = new OracleParameter[]{
                    new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input)};

                // Locks the barcode's row in the same way, keeping its flags stable until the
                // caller's transaction ends.
                string strSql = @"
                            select InScrapFlag,
                                    KilnCarID,
                                    KilnCarName,
                                    IsReworkFlag,
                                    SemiCheckID from TP_PM_InProduction where barcode=:barcode for update
                            ";
                DataSet dsTmp = oracleTrConn.GetSqlResultToDs(strSql, parameters);
                if (dsTmp != null && dsTmp.Tables[0].Rows.Count > 0)
                {
                    // The scrap-pending and kiln-car checks run before the rework check, so a
                    // barcode that fails several rules reports only the earliest one.
                    if (dsTmp.Tables[0].Rows[0]["InScrapFlag"].ToString() == "1")
                    {
                        return "条码[" + barcode + "]已经报损待审批";
                    }
                    if (!string.IsNullOrEmpty(dsTmp.Tables[0].Rows[0]["KilnCarID"].ToString()))
                    {
                        return "条码[" + barcode + "]已经在窑车[" + dsTmp.Tables[0].Rows[0]["KilnCarName"].ToString() + "]";
                    }
                    // Example: IsReworkFlag "2" is not "1", so this returns the not-in-rework
                    // message even though the piece is under repair.
                    if (dsTmp.Tables[0].Rows[0]["IsReworkFlag"].ToString() != "1")
                    {
                        return "条码[" + barcode + "]不在返工中";
                    }
                }
                else
                {
                    // The barcode is absent from TP_PM_InProduction, or the query gave no DataSet.
                    return "条码[" + barcode + "]不在在产流程";
                }
                // Passing all four tests returns null, so the caller may go on with the edit.
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 窑车移动类型为不良品返工的修改操作时的半检信息是否作废的条码有效性检查
        /// </summary>
        /// <param name="oracleTrConn"></param>
        /// <param name="barcode"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        private static string CheckBarcodeByEditNoPass(IDBTransaction oracleTrConn, string barcode, SUserInfo sUserInfo)
        {
            // Unlike the other two checks, this one does not read TP_PM_InProduction. It requires
            // only that the barcode be present in the recycle bin at goods level type 13.
            try
            {
                OracleParameter[] parameters = new OracleParameter[]{
                    new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input)};

                // Matches only recycle-bin rows whose goods level type is 13, the same type that
                // AddSemiCheckDataNoPass writes. The for update clause locks any matching rows for
                // the rest of the transaction.
                string strSql = @" select 1 from TP_PM_InProductionTrash where barcode=:barcode and GoodsLevelTypeID=13 for update";
                DataSet dsTmp = oracleTrConn.GetSqlResultToDs(strSql, parameters);
                // Only a zero row count fails here. One or more matching rows pass, and the
                // contents of those rows are not examined.
                if (dsTmp != null && dsTmp.Tables[0].Rows.Count == 0)
                {
                    return "条码[" + barcode + "]不在在产回收站中";
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }        
        /// <summary>
        /// 添加半检单数据 非返修
        /// </summary>
        /// <param name="oracleTrConn"></param>
        /// <param name="entity"></param>
        /// <returns></returns>
        private static string AddSemiCheckData(IDBTransaction oracleTrConn, SemiCheckEntity entity, SUserInfo sUserInfo)
        {
            //1.插入半检单
            string sqlString = @"insert into tp_pm_semicheck (semicheckid, barcode, productionlineid, procedureid, proceduretime, proceduremodel, modeltype, organizationid, goodsid, goodscode, userid, usercode, productiondataid, logoid, ispublicbody, specialrepairflag, goodslevelid, goodsleveltypeid, groutingdailyid, groutingdailydetailid, groutinglineid, groutinglinecode, groutinglinename, gmouldtypeid, canmanytimes, groutinglinedetailid, groutingdate, groutingmouldcode, mouldcode, groutinguserid, groutingusercode, groutingnum, semichecktype, semicheckuserID, semicheckusercode, semichecktime, remarks, accountid, createuserid, updateuserid, reworkprocedureid, reworkprocedurecode, reworkuserid, reworkusercode) select :semicheckid, TP_PM_InProduction.barcode, TP_PM_InProduction.productionlineid, TP_PM_InProduction.procedureid, TP_PM_InProduction.proceduretime, TP_PM_InProduction.proceduremodel, TP_PM_InProduction.modeltype, tp_pc_procedure.organizationid, TP_PM_InProduction.goodsid, TP_PM_InProduction.goodscode, TP_PM_InProduction.userid, tp_mst_user.usercode, TP_PM_InProduction.productiondataid, TP_PM_InProduction.logoid, TP_PM_InProduction.ispublicbody, TP_PM_InProduction.specialrepairflag, TP_PM_InProduction.goodslevelid, TP_PM_InProduction.goodsleveltypeid, TP_PM_InProduction.groutingdailyid, TP_PM_InProduction.groutingdailydetailid, TP_PM_InProduction.groutinglineid, TP_PM_InProduction.groutinglinecode, TP_PM_InProduction.groutinglinename, TP_PM_InProduction.gmouldtypeid, TP_PM_InProduction.canmanytimes, TP_PM_InProduction.groutinglinedetailid, TP_PM_InProduction.groutingdate, TP_PM_InProduction.groutingmouldcode, TP_PM_InProduction.mouldcode, TP_PM_InProduction.groutinguserid, TP_PM_InProduction.groutingusercode, TP_PM_InProduction.groutingnum, :semichecktype, :semicheckuserID, :semicheckusercode, sysdate, :remarks, :accountid, :createuserid, :updateuserid, :reworkprocedureid, :reworkprocedurecode, :reworkuserid, :reworkusercode from TP_PM_InProduction left join tp_mst_user on TP_PM_InProduction.UserID=tp_mst_user.userid  left join tp_pc_procedure on TP_PM_InProduction.ProcedureID=tp_pc_procedure.ProcedureID  where TP_PM_InProduction.barcode=:barcode";
            // The insert ... select copies the barcode's production, goods, level and grouting
            // columns from TP_PM_InProduction. It takes usercode from tp_mst_user and
            // organizationid from tp_pc_procedure through left joins, so a missing user or
            // procedure gives NULL in those columns instead of dropping the row. The inspection
            // time is sysdate; the remaining values come from these parameters.
            OracleParameter[] parameters = new OracleParameter[]{
                    new OracleParameter(":semicheckid", entity.SemiCheckID),
                    new OracleParameter(":semichecktype", entity.SemiCheckType),
                    new OracleParameter(":semicheckuserID", entity.SemiCheckUserID),
                    new OracleParameter(":semicheckusercode", entity.SemiCheckUserCode),
                    new OracleParameter(":remarks", entity.Remarks),
                    new OracleParameter(":accountid", sUserInfo.AccountID),
                    new OracleParameter(":createuserid", sUserInfo.UserID),
                    new OracleParameter(":updateuserid", sUserInfo.UserID),
                    new OracleParameter(":barcode", entity.BarCode),
                    new OracleParameter(":reworkprocedureid", entity.ReworkProcedureID),
                    new OracleParameter(":reworkprocedurecode", entity.ReworkProcedureCode),
                    new OracleParameter(":reworkuserid", entity.ReworkUserID),
                    new OracleParameter(":reworkusercode", entity.ReworkUserCode)};
            // Any parameter whose value is null or an empty string is sent as DBNull. For example,
            // Remarks "" or a null ReworkUserCode are stored as NULL, while a numeric 0 becomes
            // "0" and is kept.
            foreach (OracleParameter para in parameters)
            {
                if (string.IsNullOrEmpty(para.Value + ""))
                {
                    para.Value = DBNull.Value;
                }
            }
            // The affected count equals the number of TP_PM_InProduction rows for the barcode,
            // because the insert selects from that table.
            int ret = oracleTrConn.ExecuteNonQuery(sqlString, parameters);
            // Any count other than one returns the generic save-failed message. Example: 0 when
            // the barcode has no TP_PM_InProduction row.
            if (ret != 1)
            {
                return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
            }
            return null;
        }
        /// <summary>
        /// 添加半检单数据 不良品
        /// </summary>
        /// <param name="oracleTrConn"></param>
        /// <param name="entity"></param>
        /// <returns></returns>
        private static string AddSemiCheckDataNoPass(IDBTransaction oracleTrConn, SemiCheckEntity entity, SUserInfo sUserInfo)
        {
            //1.插入半检单
            string sqlString = @"insert into tp_pm_semicheck (semicheckid, barcode, productionlineid, procedureid, proceduretime, proceduremodel, modeltype, organizationid, goodsid, goodscode, userid, usercode, productiondataid, logoid, ispublicbody, specialrepairflag, goodslevelid, goodsleveltypeid, groutingdailyid, groutingdailydetailid, groutinglineid, groutinglinecode, groutinglinename, gmouldtypeid, canmanytimes, groutinglinedetailid, groutingdate, groutingmouldcode, mouldcode, groutinguserid, groutingusercode, groutingnum, semichecktype, semicheckuserID, semicheckusercode, semichecktime, remarks, accountid, createuserid, updateuserid, reworkprocedureid, reworkprocedurecode, reworkuserid, reworkusercode) select :semicheckid, TP_PM_InProduction.barcode, TP_PM_InProduction.productionlineid, TP_PM_InProduction.procedureid, TP_PM_InProduction.proceduretime, TP_PM_InProduction.proceduremodel, TP_PM_InProduction.modeltype, tp_pc_procedure.organizationid, TP_PM_InProduction.goodsid, TP_PM_InProduction.goodscode, TP_PM_InProduction.userid, tp_mst_user.usercode, TP_PM_InProduction.productiondataid, TP_PM_InProduction.logoid, TP_PM_InProduction.ispublicbody, TP_PM_InProduction.specialrepairflag, (select GoodsLevelID from tp_mst_goodslevel where GoodsLevelTypeID=13 and accountid=:accountid), 13, TP_PM_InProduction.groutingdailyid, TP_PM_InProduction.groutingdailydetailid, TP_PM_InProduction.groutinglineid, TP_PM_InProduction.groutinglinecode, TP_PM_InProduction.groutinglinename, TP_PM_InProduction.gmouldtypeid, TP_PM_InProduction.canmanytimes, TP_PM_InProduction.groutinglinedetailid, TP_PM_InProduction.groutingdate, TP_PM_InProduction.groutingmouldcode, TP_PM_InProduction.mouldcode, TP_PM_InProduction.groutinguserid, TP_PM_InProduction.groutingusercode, TP_PM_InProduction.groutingnum, :semichecktype, :semicheckuserID, :semicheckusercode, sysdate, :remarks, :accountid, :createuserid, :updateuserid, :reworkprocedureid, :reworkprocedurecode, :reworkuserid, :reworkusercode from TP_PM_InProduction left join tp_mst_user on TP_PM_InProduction.UserID=tp_mst_user.userid  left join tp_pc_procedure on TP_PM_InProduction.ProcedureID=tp_pc_procedure.ProcedureID  where TP_PM_InProduction.barcode=:barcode";
            // Differs from AddSemiCheckData only in the goods level. goodsleveltypeid is fixed at
            // 13, and goodslevelid is looked up in tp_mst_goodslevel for type 13 in the session's
            // account instead of copying the piece's current level. That scalar subquery yields
            // NULL if no such level exists, and Oracle raises an error if more than one does.
            OracleParameter[] parameters = new OracleParameter[]{
                    new OracleParameter(":semicheckid", entity.SemiCheckID),
                    new OracleParameter(":semichecktype", entity.SemiCheckType),
                    new OracleParameter(":semicheckuserID", entity.SemiCheckUserID),
                    new OracleParameter(":semicheckusercode", entity.SemiCheckUserCode),
                    new OracleParameter(":remarks", entity.Remarks),
                    new OracleParameter(":accountid", sUserInfo.AccountID),
                    new OracleParameter(":createuserid", sUserInfo.UserID),
                    new OracleParameter(":updateuserid", sUserInfo.UserID),
                    new OracleParameter(":accountid", sUserInfo.AccountID),
                    new OracleParameter(":barcode", entity.BarCode),
                    new OracleParameter(":reworkprocedureid", entity.ReworkProcedureID),
                    new OracleParameter(":reworkprocedurecode", entity.ReworkProcedureCode),
                    new OracleParameter(":reworkuserid", entity.ReworkUserID),
                    new OracleParameter(":reworkusercode", entity.ReworkUserCode)};
            // Uses the same blank-to-DBNull conversion as AddSemiCheckData, applied to every entry
            // in this array.
            foreach (OracleParameter para in parameters)
            {
                if (string.IsNullOrEmpty(para.Value + ""))
                {
                    para.Value = DBNull.Value;
                }
            }
            // The row count again equals the number of TP_PM_InProduction rows for the barcode.
            int ret = oracleTrConn.ExecuteNonQuery(sqlString, parameters);
            // Exactly one inserted row is the only success. Zero means the barcode has no
            // in-production row.
            if (ret != 1)
            {
                return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
            }
            return null;
        }
        /// <summary>
        /// 添加半检单数据 废品
        /// </summary>
        /// <param name="oracleTrConn"></param>
        /// <param name="entity"></param>
        /// <returns></returns>
        private static string AddSemiCheckDataTrash(IDBTransaction oracleTrConn, SemiCheckEntity entity, SUserInfo sUserInfo)
        {
            //1.插入半检单
            string sqlString = @"insert into tp_pm_semicheck (semicheckid, barcode, productionlineid, procedureid, proceduretime, proceduremodel, modeltype, organizationid, goodsid, goodscode, userid, usercode, productiondataid, logoid, ispublicbody, specialrepairflag, goodslevelid, goodsleveltypeid, groutingdailyid, groutingdailydetailid, groutinglineid, groutinglinecode, groutinglinename, gmouldtypeid, canmanytimes, groutinglinedetailid, groutingdate, groutingmouldcode, mouldcode, groutinguserid, groutingusercode, groutingnum, semichecktype, semicheckuserID, semicheckusercode, semichecktime, remarks, accountid, createuserid, updateuserid, reworkprocedureid, reworkprocedurecode, reworkuserid, reworkusercode) select :semicheckid, trash.barcode, trash.productionlineid, trash.procedureid, trash.proceduretime, trash.proceduremodel, trash.modeltype, tp_pc_procedure.organizationid, trash.goodsid, trash.goodscode, trash.userid, tp_mst_user.usercode, trash.productiondataid, trash.logoid, trash.ispublicbody, trash.specialrepairflag, trash.goodslevelid, trash.goodsleveltypeid, trash.groutingdailyid, trash.groutingdailydetailid, trash.groutinglineid, trash.groutinglinecode, trash.groutinglinename, trash.gmouldtypeid, trash.canmanytimes, trash.groutinglinedetailid, trash.groutingdate, trash.groutingmouldcode, trash.mouldcode, trash.groutinguserid, trash.groutingusercode, trash.groutingnum, :semichecktype, :semicheckuserID, :semicheckusercode, sysdate, :remarks, :accountid, :createuserid, :updateuserid, :reworkprocedureid, :reworkprocedurecode, :reworkuserid, :reworkusercode from TP_PM_InProductionTrash trash left join tp_mst_user on trash.UserID=tp_mst_user.userid  left join tp_pc_procedure on trash.ProcedureID=tp_pc_procedure.ProcedureID  where trash.barcode=:barcode";
            // Uses the same column list as the other inserts, but the source is
            // TP_PM_InProductionTrash (aliased trash). It therefore records a piece whose row is
            // in the recycle bin rather than in production, and copies the goods level columns as
            // they stand in that row.
            OracleParameter[] parameters = new OracleParameter[]{
                    new OracleParameter(":semicheckid", entity.SemiCheckID),
                    new OracleParameter(":semichecktype", entity.SemiCheckType),
                    new OracleParameter(":semicheckuserID", entity.SemiCheckUserID),
                    new OracleParameter(":semicheckusercode", entity.SemiCheckUserCode),
                    new OracleParameter(":remarks", entity.Remarks),
                    new OracleParameter(":accountid", sUserInfo.AccountID),
                    new OracleParameter(":createuserid", sUserInfo.UserID),
                    new OracleParameter(":updateuserid", sUserInfo.UserID),
                    new OracleParameter(":barcode", entity.BarCode),
                    new OracleParameter(":reworkprocedureid", entity.ReworkProcedureID),
                    new OracleParameter(":reworkprocedurecode", entity.ReworkProcedureCode),
                    new OracleParameter(":reworkuserid", entity.ReworkUserID),
                    new OracleParameter(":reworkusercode", entity.ReworkUserCode)};
            // Blank parameter values are stored as NULL, as in the other inserts.
            foreach (OracleParameter para in parameters)
            {
                if (string.IsNullOrEmpty(para.Value + ""))
                {
                    para.Value = DBNull.Value;
                }
            }
            // The where clause filters only on barcode, not on level type, so every recycle-bin
            // row for the barcode is copied. Two such rows give ret 2, which also produces the
            // failure message below.
            int ret = oracleTrConn.ExecuteNonQuery(sqlString, parameters);
            if (ret != 1)
            {
                return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
            }
            return null;
        }        
        /// <summary>
        /// 按半检单ID作废半检单数据（做废有效标示）
        /// </summary>
        /// <param name="oracleTrConn"></param>
        /// <param name="entity"></param>
        /// <returns></returns>
        private static string SetSemiCheckDataValueFlag(IDBTransaction oracleTrConn, SemiCheckEntity entity, SUserInfo sUserInfo)
        {
            //1.修改半检单状态
            string sqlString = @"update TP_PM_SemiCheck
                                     set BackOutUserID=:BackOutUserID,
                                         BackOutUserCode=:BackOutUserCode,
                                         BackOutFlag=1,
                                         BackOutTime=sysdate,
                                         ValueFlag='0',
                                         updateuserid=:updateuserid
                                         where semicheckid=:semicheckid";
            // Voiding marks the record as backed out by the current session user, stamps
            // BackOutTime with sysdate and sets ValueFlag to '0'. The row is kept, not deleted.
            // This first parameter set is not passed through the blank-to-DBNull conversion.
            OracleParameter[] parameters = new OracleParameter[]{
                    new OracleParameter(":semicheckid", entity.SemiCheckID),
                    new OracleParameter(":updateuserid", sUserInfo.UserID),
                    new OracleParameter(":BackOutUserID", sUserInfo.UserID),
                    new OracleParameter(":BackOutUserCode", sUserInfo.UserCode)};
            // The header's affected-row count starts the running total that decides success at the
            // end.
            int ret = oracleTrConn.ExecuteNonQuery(sqlString, parameters);
            //2.修改所有缺陷状态
            string dedectsql = @"update TP_PM_SemiCheckDefect
                                     set 
                                         ValueFlag='0',
                                         updateuserid=:updateuserid
                                         where semicheckid=:semicheckid";
            //3.修改所有缺陷责任人状态
            string defectResponsiblesql = @"update TP_PM_SCDefectResponsible
                                     set 
                                         ValueFlag='0',
                                         updateuserid=:updateuserid
                                         where semicheckid=:semicheckid";
            // The defect and responsible updates share one parameter array and are both keyed by
            // the same semicheck ID, so voiding reaches every child row stored under that record.
            parameters = new OracleParameter[]{
                    new OracleParameter(":semicheckid", entity.SemiCheckID),
                    new OracleParameter(":updateuserid", sUserInfo.UserID)};
            foreach (OracleParameter para in parameters)
            {
                if (string.IsNullOrEmpty(para.Value + ""))
                {
                    para.Value = DBNull.Value;
                }
            }
            // Each child update may touch zero or many rows; a record with no defects adds 0 here.
            ret += oracleTrConn.ExecuteNonQuery(dedectsql, parameters);
            ret += oracleTrConn.ExecuteNonQuery(defectResponsiblesql, parameters);
            // Failure is reported only when all three updates affected nothing, that is, when the
            // semicheck ID matched no row anywhere. Example: header 1, defects 0, responsibles 0
            // gives ret 1, and the method returns null.
            if (ret == 0)
            {
                return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
            }
            return null;
        }
        /// <summary>
        /// 添加半检单缺陷数据
        /// </summary>
        /// <param name="oracleTrConn"></param>
        /// <param name="semiCheckDefect"></param>
        /// <returns></returns>
        private static string AddSemiCheckDefect(IDBTransaction oracleTrConn, SemiCheckDefectEntity semiCheckDefect, SUserInfo sUserInfo)
        {
            // The defect's key is drawn from SEQ_PM_SemiCheckDefect_ID before inserting, because
            // the same value must also be written into each responsible row below.
            string sqlString1 = @"select SEQ_PM_SemiCheckDefect_ID.nextval from dual";
            string defectID = oracleTrConn.GetSqlResultToStr(sqlString1, null);
            int defectIdint = 0;
            // An empty sequence result aborts with the save-failed message before any insert;
            // otherwise the text is parsed as an int.
            if (!string.IsNullOrEmpty(defectID))
            {
                defectIdint = int.Parse(defectID);
            }
            else
            {
                return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
            }
            // Unlike the semicheck inserts, these parameters skip the blank-to-DBNull loop, so
            // values are passed as the entity holds them.
            sqlString1 = @"insert into TP_PM_SemiCheckDefect (semicheckdefectid, semicheckid, defectid, defectcode, defectname, defectpositionid, defectpositioncode, defectpositionname, scrapResponFlag, defectproductiondataid, defectprocedureid, defectuserid, defectusercode, remarks, accountid, createuserid, updateuserid) values ( :semicheckdefectid, :semicheckid, :defectid, :defectcode, :defectname, :defectpositionid, :defectpositioncode, :defectpositionname, :scrapResponFlag, :defectproductiondataid, :defectprocedureid, :defectuserid, :defectusercode, :remarks, :accountid, :createuserid, :updateuserid)";
            OracleParameter[] parameters = new OracleParameter[]{
                    new OracleParameter(":semicheckdefectid", defectIdint),
                    new OracleParameter(":semicheckid", semiCheckDefect.SemiCheckID),
                    new OracleParameter(":defectid", semiCheckDefect.DefectID),
                    new OracleParameter(":defectcode", semiCheckDefect.DefectCode),
                    new OracleParameter(":defectname", semiCheckDefect.DefectName),
                    new OracleParameter(":defectpositionid", semiCheckDefect.DefectPositionID),
                    new OracleParameter(":defectpositioncode", semiCheckDefect.DefectPositionCode),
                    new OracleParameter(":defectpositionname", semiCheckDefect.DefectPositionName),
                    new OracleParameter(":scrapResponFlag", semiCheckDefect.ScrapResponFlag),
                    new OracleParameter(":defectproductiondataid", semiCheckDefect.DefectProductionDataID),
                    new OracleParameter(":defectprocedureid", semiCheckDefect.DefectProcedureID),
                    new OracleParameter(":defectuserid", semiCheckDefect.DefectUserID),
                    new OracleParameter(":defectusercode", semiCheckDefect.DefectUserCode),
                    new OracleParameter(":remarks", semiCheckDefect.Remarks),
                    new OracleParameter(":accountid", sUserInfo.AccountID),
                    new OracleParameter(":createuserid", sUserInfo.UserID),
                    new OracleParameter(":updateuserid", sUserInfo.UserID)};
            // A count other than one returns before any responsible rows are written.
            int ret = oracleTrConn.ExecuteNonQuery(sqlString1, parameters);
            if (ret != 1)
            {
                return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
            }
            //添加缺陷责任人员信息
            if (semiCheckDefect.DefectResponsibles != null)
            {
                // Each responsible person becomes one TP_PM_SCDefectResponsible row, linked by
                // both the new defect ID and the semicheck ID. The semicheck ID link is what lets
                // SetSemiCheckDataValueFlag void these rows by semicheck ID. A null list writes
                // only the defect row.
                foreach (SemiCheckResponsibleEntity defectResponsible in semiCheckDefect.DefectResponsibles)
                {
                    sqlString1 = @"insert into TP_PM_SCDefectResponsible (semicheckdefectid, staffid, semicheckid, userid, usercode, Ujobsid, SJobsID, staffstatus, accountid, createuserid, updateuserid) values (:semicheckdefectid, :staffid, :semicheckid, :userid, :usercode, :ujobsid, :sjobsid, :staffstatus, :accountid, :createuserid, :updateuserid)";
                    parameters = new OracleParameter[]{
                    new OracleParameter(":semicheckdefectid", defectIdint),
                    new OracleParameter(":staffid", defectResponsible.StaffID),
                    new OracleParameter(":semicheckid", semiCheckDefect.SemiCheckID),
                    new OracleParameter(":userid", defectResponsible.UserID),
                    new OracleParameter(":usercode", defectResponsible.UserCode),
                    new OracleParameter(":ujobsid", defectResponsible.UJobsID),
                    new OracleParameter(":sjobsid", defectResponsible.SJobsID),
                    new OracleParameter(":staffstatus", defectResponsible.StaffStatus),
                    new OracleParameter(":accountid", sUserInfo.AccountID),
                    new OracleParameter(":createuserid", sUserInfo.UserID),
                    new OracleParameter(":updateuserid", sUserInfo.UserID)};
                    // The first responsible insert that does not affect exactly one row stops the
                    // loop and returns the message. Rows inserted before it were already written
                    // through the caller's transaction.
                    ret = oracleTrConn.ExecuteNonQuery(sqlString1, parameters);
                    if (ret != 1)
                    {
                        return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
                    }
                }
            }
            // Null means the defect row and all of its responsible rows were inserted.
            return null;
        } 
    }
}
