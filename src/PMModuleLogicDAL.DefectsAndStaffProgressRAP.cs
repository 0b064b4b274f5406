/*
 * Writes two kinds of production records to Oracle: quality-inspection defects with their
 * responsible staff, missed-inspection staff and images, and staff progress RAP entries. AddDefect
 * runs inside a transaction the caller opens. It draws one defect ID from a sequence, inserts the
 * main defect row, then inserts every child row under that same ID, and returns null on success or
 * a formatted warning at the first failed step. SaveStaffProgressRAPInfo opens, commits and closes
 * its own transaction. It either inserts a new RAP row under a fresh sequence ID or, after an
 * audit-status and timestamp check, updates an existing one.
 */
using System;
using System.Data;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Oracle.DataAccess.Client;
using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Service.CommonModuleLogic;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogicDAL
    {
        #region "不良加载、质检保存、质检加载、添加不良、删除不良、不良实体转化、保存责任人、保存漏检责任人、保存图片"
        /// <summary>
        /// 添加不良
        /// </summary>
        /// <param name="oracleTrConn"></param>
        /// <param name="productionDefect"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        private static string AddDefect(IDBTransaction oracleTrConn, ProductionDefectEntity productionDefect, SUserInfo sUserInfo)
        {
            //生成明细表ID
            string strSQL = @"select SEQ_PM_Defect_DefectID.nextval from dual";
            // The sequence value comes back as text, or empty when nothing is returned. It becomes
            // the key shared by the defect row and all of its responsible, missed-responsible and
            // image rows, so it is fetched before any insert.
            string strResult = oracleTrConn.GetSqlResultToStr(strSQL);

            //解析结果并验证
            int iProductionDefectID = 0;
            // An empty result returns the save warning before anything has been inserted, so no
            // partial defect is written. The method performs no rollback itself; the transaction
            // passed in is left as it is.
            if (!string.IsNullOrEmpty(strResult))
            {
                // int.Parse throws an exception rather than returning a message if the sequence
                // value is above Int32.MaxValue or is not numeric.
                iProductionDefectID = int.Parse(strResult);
            }
            else
            {
                //验证结果异常，则提示DB操作错误
                return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
            }

            //保存生产条码不良信息
            strSQL = @"insert into tp_pm_defect (
                                            ProductionDefectID,
                                            productiondataid,
                                            barcode,
                                            productionlineid,
                                            productionlinecode,
                                            productionlinename,
                                            procedureid,
                                            procedurecode,
                                            procedurename,
                                            userid,
                                            usercode,
                                            username,
                                            goodsid,
                                            goodscode,
                                            goodsname,
                                            defectid,
                                            defectcode,
                                            defectname,
                                            defectpositionid,
                                            defectpositioncode,
                                            defectpositionname,
                                            scrapResponFlag,
                                            defectproductiondataid,
                                            defectprocedureid,
                                            defectprocedurecode,
                                            defectprocedurename,
                                            defectuserid,
                                            defectusercode,
                                            defectusername,
                                            defectjobs,
                                            remarks,
                                            accountid,
                                            createuserid,
                                            defectfine,
                                            misseduserid,
                                            missedusercode,
                                            missedusername,
                                            updateuserid,
                                            SpecialDefect,DefectDeductionNum,CheckTime
                                        )
                                        values
                                        (
                                            :ProductionDefectID,
                                            :productiondataid,
                                            :barcode,
                                            :productionlineid,
                                            :productionlinecode,
                                            :productionlinename,
                                            :procedureid,
                                            :procedurecode,
                                            :procedurename,
                                            :userid,
                                            :usercode,
                                            :username,
                                            :goodsid,
                                            :goodscode,
                                            :goodsname,
                                            :defectid,
                                            :defectcode,
                                            :defectname,
                                            :defectpositionid,
                                            :defectpositioncode,
                                            :defectpositionname,
                                            :scrapResponFlag,
                                            :defectproductiondataid,
                                            :defectprocedureid,
                                            :defectprocedurecode,
                                            :defectprocedurename,
                                            :defectuserid,
                                            :defectusercode,
                                            :defectusername,
                                            :defectjobs,
                                            :remarks,
                                            :accountid,
                                            :createuserid,
                                            :defectfine,
                                            :misseduserid,
                                            :missedusercode,
                                            :missedusername,
                                            :updateuserid,:SpecialDefect,:DefectDeductionNum,:CheckTime
                                        )";
            // Both branches below build the same parameter list in the same order as the
            // placeholders in the insert. Only the CheckTime value differs, so a new column must
            // be added to both arrays and to the SQL in the same position.
            OracleParameter[] oraParams = null;
            // A null IsPDA selects the non-PDA path, which binds CheckTime directly. Any non-null
            // value, whatever it holds, selects the PDA path, which reads PDACheckTime instead.
            if (productionDefect.IsPDA == null)
            {
                // Defaults are applied here. A null SpecialDefect is stored as "0" and a null
                // DefectDeductionNum as decimal 0. CheckTime is bound as null when it is null or
                // its ToString() is empty; otherwise the value passes through unchanged.
                oraParams = new OracleParameter[]
                                {
                                    new OracleParameter(":ProductionDefectID", iProductionDefectID),
                                    new OracleParameter(":productiondataid", productionDefect.ProductionDataID),
                                    new OracleParameter(":barcode", productionDefect.BarCode),
                                    new OracleParameter(":productionlineid", productionDefect.ProductionLineID),
                                    new OracleParameter(":productionlinecode", productionDefect.ProductionLineCode),
                                    new OracleParameter(":productionlinename", productionDefect.ProductionLineName),
                                    new OracleParameter(":procedureid", productionDefect.ProcedureID),
                                    new OracleParameter(":procedurecode", productionDefect.ProcedureCode),
                                    new OracleParameter(":procedurename", productionDefect.ProcedureName),
                                    new OracleParameter(":userid", productionDefect.UserID),
                                    new OracleParameter(":usercode", productionDefect.UserCode),
                                    new OracleParameter(":username", productionDefect.UserName),
                                    new OracleParameter(":goodsid", productionDefect.GoodsID),
                                    new OracleParameter(":goodscode", productionDefect.GoodsCode),
                                    new OracleParameter(":goodsname", productionDefect.GoodsName),
                                    new OracleParameter(":defectid", productionDefect.DefectID),
                                    new OracleParameter(":defectcode", productionDefect.DefectCode),
                                    new OracleParameter(":defectname", productionDefect.DefectName),
                                    new OracleParameter(":defectpositionid", productionDefect.DefectPositionID),
                                    new OracleParameter(":defectpositioncode", productionDefect.DefectPositionCode),
                                    new OracleParameter(":defectpositionname", productionDefect.DefectPositionName),
                                    new OracleParameter(":scrapResponFlag", productionDefect.ScrapResponFlag),
                                    new OracleParameter(":defectproductiondataid", productionDefect.DefectProductionDataID),
                                    new OracleParameter(":defectprocedureid", productionDefect.DefectProcedureID),
                                    new OracleParameter(":defectprocedurecode", productionDefect.DefectProcedureCode),
                                    new OracleParameter(":defectprocedurename", productionDefect.DefectProcedureName),
                                    new OracleParameter(":defectuserid", productionDefect.DefectUserID),
                                    new OracleParameter(":defectusercode", productionDefect.DefectUserCode),
                                    new OracleParameter(":defectusername", productionDefect.DefectUserName),
                                    new OracleParameter(":defectjobs", productionDefect.DefectJobs),
                                    new OracleParameter(":remarks", productionDefect.Remarks),
                                    new OracleParameter(":accountid", sUserInfo.AccountID),
                                    new OracleParameter(":createuserid", sUserInfo.UserID),
                                    new OracleParameter(":defectfine", productionDefect.DefectFine),
                                    new OracleParameter(":misseduserid", productionDefect.MissedUserID),
                                    new OracleParameter(":missedusercode", productionDefect.MissedUserCode),
                                    new OracleParameter(":missedusername", productionDefect.MissedUserName),
                                    new OracleParameter(":updateuserid", sUserInfo.UserID),
                                    new OracleParameter(":SpecialDefect", productionDefect.SpecialDefect==null?"0":productionDefect.SpecialDefect),
                                    new OracleParameter(":DefectDeductionNum", productionDefect.DefectDeductionNum==null?new decimal(0):productionDefect.DefectDeductionNum),
                                    new OracleParameter(":CheckTime", ((productionDefect.CheckTime==null||productionDefect.CheckTime.ToString()==string.Empty)?null:productionDefect.CheckTime))
                                };
            }
            else
            {
                // Stays null unless PDACheckTime is present and non-empty, so an empty PDA time
                // stores a null CheckTime rather than failing.
                DateTime? PDACheckTime = null;
                if (productionDefect.PDACheckTime != null)
                {
                    if (productionDefect.PDACheckTime.ToString() != string.Empty)
                    {
                        // Convert.ToDateTime throws if the value cannot be read as a date. That
                        // aborts the method with an exception instead of the usual warning string,
                        // after the sequence value has already been consumed.
                        PDACheckTime = Convert.ToDateTime(productionDefect.PDACheckTime);
                    }
                }
                // Same bindings as the non-PDA array, except the final CheckTime comes from the
                // converted PDA value.
                oraParams = new OracleParameter[]
                                {
                                    new OracleParameter(":ProductionDefectID", iProductionDefectID),
                                    new OracleParameter(":productiondataid", productionDefect.ProductionDataID),
                                    new OracleParameter(":barcode", productionDefect.BarCode),
                                    new OracleParameter(":productionlineid", productionDefect.ProductionLineID),
                                    new OracleParameter(":productionlinecode", productionDefect.ProductionLineCode),
                                    new OracleParameter(":productionlinename", productionDefect.ProductionLineName),
                                    new OracleParameter(":procedureid", productionDefect.ProcedureID),
                                    new OracleParameter(":procedurecode", productionDefect.ProcedureCode),
                                    new OracleParameter(":procedurename", productionDefect.ProcedureName),
                                    new OracleParameter(":userid", productionDefect.UserID),
                                    new OracleParameter(":usercode", productionDefect.UserCode),
                                    new OracleParameter(":username", productionDefect.UserName),
                                    new OracleParameter(":goodsid", productionDefect.GoodsID),
                                    new OracleParameter(":goodscode", productionDefect.GoodsCode),
                                    new OracleParameter(":goodsname", productionDefect.GoodsName),
                                    new OracleParameter(":defectid", productionDefect.DefectID),
                                    new OracleParameter(":defectcode", productionDefect.DefectCode),
                                    new OracleParameter(":defectname", productionDefect.DefectName),
                                    new OracleParameter(":defectpositionid", productionDefect.DefectPositionID),
                                    new OracleParameter(":defectpositioncode", productionDefect.DefectPositionCode),
                                    new OracleParameter(":defectpositionname", productionDefect.DefectPositionName),
                                    new OracleParameter(":scrapResponFlag", productionDefect.ScrapResponFlag),
                                    new OracleParameter(":defectproductiondataid", productionDefect.DefectProductionDataID),
                                    new OracleParameter(":defectprocedureid", productionDefect.DefectProcedureID),
                                    new OracleParameter(":defectprocedurecode", productionDefect.DefectProcedureCode),
                                    new OracleParameter(":defectprocedurename", productionDefect.DefectProcedureName),
                                    new OracleParameter(":defectuserid", productionDefect.DefectUserID),
                                    new OracleParameter(":defectusercode", productionDefect.DefectUserCode),
                                    new OracleParameter(":defectusername", productionDefect.DefectUserName),
                                    new OracleParameter(":defectjobs", productionDefect.DefectJobs),
                                    new OracleParameter(":remarks", productionDefect.Remarks),
                                    new OracleParameter(":accountid", sUserInfo.AccountID),
                                    new OracleParameter(":createuserid", sUserInfo.UserID),
                                    new OracleParameter(":defectfine", productionDefect.DefectFine),
                                    new OracleParameter(":misseduserid", productionDefect.MissedUserID),
                                    new OracleParameter(":missedusercode", productionDefect.MissedUserCode),
                                    new OracleParameter(":missedusername", productionDefect.MissedUserName),
                                    new OracleParameter(":updateuserid", sUserInfo.UserID),
                                    new OracleParameter(":SpecialDefect", productionDefect.SpecialDefect==null?"0":productionDefect.SpecialDefect),
                                    new OracleParameter(":DefectDeductionNum", productionDefect.DefectDeductionNum==null?new decimal(0):productionDefect.DefectDeductionNum),
                                    new OracleParameter(":CheckTime", PDACheckTime)
                                };
            }

            //保存生产条码不良信息
            int result = oracleTrConn.ExecuteNonQuery(strSQL, oraParams);
            // The insert must affect exactly one row. Any other count returns the same save
            // warning used for the sequence failure, so the caller cannot tell which step failed
            // from the text alone.
            if (result != 1)
            {
                return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
            }

            //保存生产条码不良责任人信息
            if (productionDefect.DefectResponsibles != null)
            {
                // Each responsible person becomes one row linked by the defect ID drawn above. On
                // a failed row the method returns at once, and rows already inserted for this
                // defect remain in the caller's transaction.
                foreach (DefectResponsibleEntity defectResponsible in productionDefect.DefectResponsibles)
                {
                    strSQL = @"insert into tp_pm_defectresponsible 
                                            (productiondefectid,
                                             staffid,
                                             userid,
                                             usercode,
                                             Ujobsid,
                                             SJobsID,
                                             staffstatus,
                                             accountid,
                                             createuserid,
                                             updateuserid)
                                        values
                                            (:productiondefectid,
                                             :staffid,
                                             :userid,
                                             :usercode,
                                             :ujobsid,
                                             :sjobsid,
                                             :staffstatus,
                                             :accountid,
                                             :createuserid,
                                             :updateuserid)";
                    // AccountID and the creating/updating user come from the session info, not
                    // from the entity, so every child row carries the current user's account.
                    oraParams = new OracleParameter[]
                                    {
                                        new OracleParameter(":productiondefectid", iProductionDefectID),
                                        new OracleParameter(":staffid", defectResponsible.StaffID),
                                        new OracleParameter(":userid", defectResponsible.UserID),
                                        new OracleParameter(":usercode", defectResponsible.UserCode),
                                        new OracleParameter(":ujobsid", defectResponsible.UJobsID),
                                        new OracleParameter(":sjobsid", defectResponsible.SJobsID),
                                        new OracleParameter(":staffstatus", defectResponsible.StaffStatus),
                                        new OracleParameter(":accountid", sUserInfo.AccountID),
                                        new OracleParameter(":createuserid", sUserInfo.UserID),
                                        new OracleParameter(":updateuserid", sUserInfo.UserID)
                                    };
                    // Each responsible insert is checked for exactly one affected row before the
                    // loop moves on.
                    result = oracleTrConn.ExecuteNonQuery(strSQL, oraParams);
                    if (result != 1)
                    {
                        return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
                    }
                }
            }

            //保存生产条码不良漏检责任人信息
            if (productionDefect.DefectMissedResponsibles != null)
            {
                // Mirrors the responsible loop against the missed-inspection table, with identical
                // columns and the same stop-at-first-failure rule. A null list skips it; an empty
                // list inserts nothing.
                foreach (DefectMissedResponsibleEntity defectMissedResponsible in productionDefect.DefectMissedResponsibles)
                {
                    strSQL = @"insert into TP_PM_DefectMissedResponsible 
                                            (productiondefectid,
                                             staffid,
                                             userid,
                                             usercode,
                                             Ujobsid,
                                             SJobsID,
                                             staffstatus,
                                             accountid,
                                             createuserid,
                                             updateuserid)
                                        values
                                            (:productiondefectid,
                                             :staffid,
                                             :userid,
                                             :usercode,
                                             :ujobsid,
                                             :sjobsid,
                                             :staffstatus,
                                             :accountid,
                                             :createuserid,
                                             :updateuserid)";
                    // Bound from the missed-responsible entity, but with the same session-based
                    // account and user values as the responsible rows.
                    oraParams = new OracleParameter[]
                                    {
                                        new OracleParameter(":productiondefectid", iProductionDefectID),
                                        new OracleParameter(":staffid", defectMissedResponsible.StaffID),
                                        new OracleParameter(":userid", defectMissedResponsible.UserID),
                                        new OracleParameter(":usercode", defectMissedResponsible.UserCode),
                                        new OracleParameter(":ujobsid", defectMissedResponsible.UJobsID),
                                        new OracleParameter(":sjobsid", defectMissedResponsible.SJobsID),
                                        new OracleParameter(":staffstatus", defectMissedResponsible.StaffStatus),
                                        new OracleParameter(":accountid", sUserInfo.AccountID),
                                        new OracleParameter(":createuserid", sUserInfo.UserID),
                                        new OracleParameter(":updateuserid", sUserInfo.UserID)
                                    };
                    // One affected row is required here as well. Otherwise the method returns the
                    // save warning, leaving any earlier rows for this defect in place.
                    result = oracleTrConn.ExecuteNonQuery(strSQL, oraParams);
                    if (result != 1)
                    {
                        return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
                    }
                }
            }

            //保存图片信息
            if (productionDefect.DefectImages != null)
            {
                // Captured once, so every image of this defect passes the same moment to the
                // upload, move and thumbnail helpers, rather than each image taking its own time.
                DateTime dtToday = DateTime.Now;
                // Image handling is done file by file. The helper call for an image finishes
                // before its database row is inserted.
                foreach (DefectImageEntity defectImage in productionDefect.DefectImages)
                {
                    // An empty ImagePath means the image has not been stored yet, so it is
                    // uploaded from the Image data. A non-empty path means an already stored
                    // image, which is moved instead.
                    if (string.IsNullOrEmpty(defectImage.ImagePath))
                    {
                        //第一次上载图片
                        defectImage.ImagePath = CommonModuleLogic.CommonModuleLogic.UpLoadImg(Constant.SYSTEM_MODULE_PM, dtToday, defectImage.Image);
                        // On first upload the thumbnail is built from the same Image data that was
                        // just uploaded.
                        defectImage.ThumbnailPath = CommonModuleLogic.CommonModuleLogic.ConvertThumbnail(Constant.SYSTEM_MODULE_PM, dtToday, defectImage.Image);
                    }
                    else
                    {
                        //再次加载图片
                        defectImage.ImagePath = CommonModuleLogic.CommonModuleLogic.MoveImg(Constant.SYSTEM_MODULE_PM, dtToday, defectImage.ImagePath);
                        // On the move path the thumbnail is built from the path MoveImg returned,
                        // not the old one. This line therefore has to run after the move.
                        defectImage.ThumbnailPath = CommonModuleLogic.CommonModuleLogic.ConvertThumbnail(Constant.SYSTEM_MODULE_PM, dtToday, defectImage.ImagePath);
                    }

                    // The path and thumbnail fields are overwritten on the caller's
                    // DefectImageEntity objects before this insert. Callers see the new paths even
                    // if a later step returns a warning.
                    strSQL =
                        @"insert into tp_pm_defectimage (
                                            productiondefectid,
                                            barcode,
                                            thumbnailpath,
                                            imagepath,
                                            accountid,
                                            createuserid,
                                            updateuserid)
                                        values (
                                            :productiondefectid,
                                            :barcode,
                                            :thumbnailpath,
                                            :imagepath,
                                            :accountid,
                                            :createuserid,
                                            :updateuserid)";
                    // The barcode is copied from the parent defect, so every image row repeats the
                    // defect's barcode along with its ID.
                    oraParams = new OracleParameter[] 
                                    {
                                        new OracleParameter(":productiondefectid", iProductionDefectID),
                                        new OracleParameter(":barcode", productionDefect.BarCode),
                                        new OracleParameter(":thumbnailpath", defectImage.ThumbnailPath),
                                        new OracleParameter(":imagepath", defectImage.ImagePath),
                                        new OracleParameter(":accountid", sUserInfo.AccountID),
                                        new OracleParameter(":createuserid", sUserInfo.UserID),
                                        new OracleParameter(":updateuserid", sUserInfo.UserID)
                                    };
                    // A count other than one stops the loop with the save warning. Image files
                    // already uploaded or moved by earlier iterations are not undone here.
                    result = oracleTrConn.ExecuteNonQuery(strSQL, oraParams);
                    if (result != 1)
                    {
                        return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
                    }
                }
            }

            // Null is the success signal. Any non-null return is a user-facing warning string that
            // the caller is expected to check.
            return null;
        }
        #endregion

        #region --保存员工进度RAP信息--
        /// <summary>
        /// 保存员工进度RAP信息
        /// </summary>
        /// <param name="pProgressRAPEntity">员工进度RAP实体</param>
        /// <param name="sUserInfo">用户信息</param>
        /// <param name="pStatus">编辑状态</param>
        /// <returns></returns>
        public static PMResultEntity SaveStaffProgressRAPInfo(PMProgressRAPEntity pProgressRAPEntity, SUserInfo sUserInfo, FormMode pStatus)
        {
            // Carries the outcome back to the caller. OperateStatus holds either an OperateStatus
            // enum value or the row count of the final statement, and OperateKey holds the RAP ID.
            PMResultEntity pmResultEntity = new PMResultEntity();

            // Created before the try so that the catch and finally blocks can inspect its
            // connection state on every exit path.
            IDBTransaction mConnection = ClsDbFactory.CreateDBTransaction();
            try
            {
                // A null entity returns NonObject before Connect is called. No connection is
                // opened, so the finally block's open-state check does nothing.
                if (pProgressRAPEntity == null)
                {
                    pmResultEntity.OperateStatus = (int)OperateStatus.NonObject;
                    return pmResultEntity;
                }
                // The insert and update below, and the status check before the update, all run on
                // this one connection and are committed together only at the end.
                mConnection.Connect();
                #region 新增
                // Only FormMode.Create inserts. Every other mode, not just an edit mode, falls
                // into the update branch and needs a valid RAPID and OPTimeStamp on the entity.
                if (pStatus == FormMode.Create)
                {
                    //获取 RAPID
                    string SEQ_RAPID = mConnection.GetSqlResultToStr("Select SEQ_PM_ProgressRAP_RAPID.nextval from dual");
                    string strSql = @"Insert Into TP_PM_ProgressRAP 
                                                (RAPID,
                                                 STAFFID,
                                                 RAPTYPE, 
                                                 REASON, 
                                                 RAPDATE, 
                                                 RAPAMOUNT, 
                                                 REMARKS,
                                                 AUDITSTATUS,
                                                 ACCOUNTID,
                                                 CREATEUSERID,
                                                 UPDATEUSERID)
                                            Values (
                                                 :RAPID,
                                                 :pSTAFFID,
                                                 :pRAPTYPE,
                                                 :pREASON,
                                                 :pRAPDATE, 
                                                 :pRAPAMOUNT,
                                                 :pREMARKS,
                                                 :pAUDITSTATUS,
                                                 :pACCOUNTID,
                                                 :pCREATEUSERID,
                                                 :pUPDATEUSERID)";
                    // New entries always start with AuditStatus 0. The update path later treats
                    // any other status as not editable, so the two must agree. RAPType and
                    // RAPAmount are bound as Double, and the IDs and user fields as Int32.
                    OracleParameter[] myParams = new OracleParameter[]
                    {
                        new OracleParameter(":RAPID", OracleDbType.Int32,Convert.ToInt32(SEQ_RAPID),ParameterDirection.Input),
                        new OracleParameter(":pSTAFFID", OracleDbType.Int32,pProgressRAPEntity.StaffID,ParameterDirection.Input),
                        new OracleParameter(":pRAPTYPE", OracleDbType.Double, pProgressRAPEntity.RAPType,ParameterDirection.Input),
                        new OracleParameter(":pREASON", OracleDbType.Varchar2, pProgressRAPEntity.Reason,ParameterDirection.Input),
                        new OracleParameter(":pRAPDATE", OracleDbType.Date, pProgressRAPEntity.RAPDate,ParameterDirection.Input),
                        new OracleParameter(":pRAPAMOUNT", OracleDbType.Double, pProgressRAPEntity.RAPAmount,ParameterDirection.Input),
                        new OracleParameter(":pREMARKS", OracleDbType.Varchar2, pProgressRAPEntity.Remarks,ParameterDirection.Input),
                        new OracleParameter(":pAUDITSTATUS", OracleDbType.Int32,0,ParameterDirection.Input),
                        new OracleParameter(":pACCOUNTID", OracleDbType.Int32, sUserInfo.AccountID,ParameterDirection.Input),
                        new OracleParameter(":pCREATEUSERID", OracleDbType.Int32, sUserInfo.UserID,ParameterDirection.Input),
                        new OracleParameter(":pUPDATEUSERID", OracleDbType.Int32, sUserInfo.UserID,ParameterDirection.Input)
                    };
                    // On this path OperateStatus receives the affected row count, which is 1 for a
                    // successful insert, rather than an OperateStatus enum value.
                    pmResultEntity.OperateStatus = mConnection.ExecuteNonQuery(strSql, myParams);
                    // The same string from the sequence is converted again so that the key
                    // returned to the caller equals the key inserted.
                    pmResultEntity.OperateKey = Convert.ToInt32(SEQ_RAPID);
                }
                #endregion
                #region 修改
                else
                {

                    #region 验证审核状态
                    // This is an optimistic concurrency check. The row is found only if both the
                    // RAPID and the OPTimeStamp the caller loaded still match. Because max()
                    // always yields one row, a missing match comes back as a NULL value rather
                    // than no row.
                    string selectSQL = @"Select max(AuditStatus) From TP_PM_ProgressRAP Where RAPID = :pRAPID And OPTimeStamp = :pOPTimeStamp";
                    OracleParameter[] selectRAP = new OracleParameter[]
                    {
                        new OracleParameter(":pRAPID", OracleDbType.Int32,pProgressRAPEntity.RAPID,ParameterDirection.Input),
                        new OracleParameter(":pOPTimeStamp", OracleDbType.TimeStamp, pProgressRAPEntity.OPTimeStamp,ParameterDirection.Input)
                    };
                    // An empty string here means no row matched the ID and timestamp. Otherwise
                    // the text is the row's audit status, for example "0" for an unaudited entry.
                    String strExeEquip = mConnection.GetSqlResultToStr(selectSQL, selectRAP);
                    if (string.IsNullOrEmpty(strExeEquip))
                    {
                        // No matching row is reported as DataHasBeenDeleted. The transaction is
                        // rolled back and disconnected here, because this early return bypasses
                        // the commit below.
                        mConnection.Rollback(); mConnection.Disconnect(); pmResultEntity.OperateStatus = (int)OperateStatus.DataHasBeenDeleted; return pmResultEntity;
                    }
                    else if (!"0".Equals(strExeEquip))
                    {
                        // A matching row whose status is not "0", such as "1", is reported as
                        // DataOverdue. The record is left unchanged, since only entries still at
                        // the initial audit status may be edited.
                        mConnection.Rollback(); mConnection.Disconnect(); pmResultEntity.OperateStatus = (int)OperateStatus.DataOverdue; return pmResultEntity;
                    }
                    #endregion
                    // StaffID and AccountID are part of the WHERE clause, not the SET list. The
                    // staff member and account of an entry never change, and an entity whose
                    // StaffID differs from the stored one updates nothing. The SQL does not set
                    // OPTimeStamp.
                    String strSql = @"Update TP_PM_ProgressRAP 
                                      Set RAPTYPE = :pRAPTYPE, 
                                          REASON = :pREASON,
                                          RAPDATE = :pRAPDATE,
                                          RAPAMOUNT = :pRAPAMOUNT,
                                          REMARKS = :pREMARKS,
                                          UPDATEUSERID = :pUPDATEUSERID
                                    Where RAPID = :pRAPID 
                                        And STAFFID = :pSTAFFID
                                        And AccountID = :pAccountID";
                    // The parameters follow the order of the placeholders in the statement: SET
                    // values first, then the three WHERE keys.
                    OracleParameter[] myParams = new OracleParameter[]
                    {
                        new OracleParameter(":pRAPTYPE", OracleDbType.Double, pProgressRAPEntity.RAPType,ParameterDirection.Input),
                        new OracleParameter(":pREASON", OracleDbType.Varchar2, pProgressRAPEntity.Reason,ParameterDirection.Input),
                        new OracleParameter(":pRAPDATE", OracleDbType.Date, pProgressRAPEntity.RAPDate,ParameterDirection.Input),
                        new OracleParameter(":pRAPAMOUNT", OracleDbType.Double, pProgressRAPEntity.RAPAmount,ParameterDirection.Input),
                        new OracleParameter(":pREMARKS", OracleDbType.Varchar2, pProgressRAPEntity.Remarks,ParameterDirection.Input),
                        new OracleParameter(":pUPDATEUSERID", OracleDbType.Int32, sUserInfo.UserID,ParameterDirection.Input),
                        new OracleParameter(":pRAPID", OracleDbType.Int32,pProgressRAPEntity.RAPID,ParameterDirection.Input),
                        new OracleParameter(":pSTAFFID", OracleDbType.Int32,pProgressRAPEntity.StaffID,ParameterDirection.Input),
                        new OracleParameter(":pAccountID", OracleDbType.Int32, sUserInfo.AccountID,ParameterDirection.Input)
                    };
                    // OperateStatus becomes the row count. It is 1 normally and 0 if the StaffID
                    // or the session's AccountID does not match, in which case the method still
                    // commits and returns without an error.
                    pmResultEntity.OperateStatus = mConnection.ExecuteNonQuery(strSql, myParams);
                    // The update reports back the caller's own RAPID, since no new key is
                    // generated on this path.
                    pmResultEntity.OperateKey = pProgressRAPEntity.RAPID;
                }
                #endregion
                // Reached only by the insert path or a passed status check followed by the update,
                // so both writes commit only here.
                mConnection.Commit();
                // The connection is closed explicitly on success. The finally block's state check
                // then finds it closed and does not disconnect a second time.
                mConnection.Disconnect();
                return pmResultEntity;
            }
            catch (Exception e)
            {
                // Rollback is attempted only while the connection is open. A failure before
                // Connect, or after Disconnect, skips it.
                if (mConnection.ConnState == ConnectionState.Open)
                {
                    mConnection.Rollback();
                    mConnection.Disconnect();
                }
                // The exception is passed on to the caller after cleanup, so callers receive no
                // PMResultEntity when a database error occurs.
                throw e;
            }
            finally
            {
                // This is a last guard for any exit that left the connection open. On the normal
                // and handled-error paths the connection is already closed, so this usually does
                // nothing.
                if (mConnection.ConnState == ConnectionState.Open)
                    mConnection.Disconnect();
            }
        }
        #endregion
    }
}
