/*
 * Keeps kiln-car tracking rows and producer shift records up to date, with every statement run
 * inside the transaction the caller passes in; no method here commits or rolls back.
 * UpdatekilnCarStatus stamps the stage columns of tp_pm_kilncarstatus for loading, into-kiln,
 * out-of-kiln and unloading. CheckKilnCarrStatus asks the PRO_PM_CheckKilnCar stored procedure
 * whether a car may enter a stage and, for loading, reads back its current status. AddProducer
 * makes sure the worker has a shift setting and shift detail rows for the accounting date, and
 * AddKilnCarProducer then copies those detail rows onto a kiln-car production record, so it finds
 * them only once AddProducer or earlier work has created them. Every method reports failure as a
 * message string; success is an empty string or null.
 */
using System;
using System.Data;
using Oracle.DataAccess.Client;


using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using static Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.CommonModuleLogic;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogicDAL
    {
        /// <summary>
        /// 窑车信息修改
        /// </summary>
        /// <param name="oracleTrConn"></param>
        /// <param name="kilnCarID"></param>
        /// <param name="pModelType"></param>
        /// <param name="sUserInfo"></param>
        /// <param name="procedure"></param>
        /// <param name="kilnCarBatchNo"></param>
        /// <returns></returns>
        private static string UpdatekilnCarStatus(IDBTransaction oracleTrConn, int kilnCarID,
            ProcedureModelType pModelType, SUserInfo sUserInfo, ProcedureEntity procedure, string kilnCarBatchNo)
        {
            // These locals are shared by all four stage branches; each branch builds its own SQL
            // and parameter set.
            string strSql;
            OracleParameter[] parm;
            int intResult;
            // The branch is chosen by stage. A pModelType other than Loading, In, Out or Unloading
            // matches no branch, so no SQL runs and the method reports success.
            if (pModelType == ProcedureModelType.Loading)
            {
                #region 上料工序
                // 更新窑车所在工序
                strSql = " Update tp_pm_kilncarstatus Set KilnCarStatus = :pKilnCarStatus," +
                         "  LoadingTime = sysdate," +
                         "  IntoKilnTime = null," +
                         "  OutKilnTime = null," +
                         "  UnloadingTime = null," +
                         "  UpdateUserID = :pUpdateUserID," +
                         "  ProcedureID = :ProcedureID," +
                         "  ProcedureCode = :ProcedureCode," +
                         "  ProcedureName = :ProcedureName," +
                         "  ModelType = :ModelType," +
                         "  kilnCarBatchNo = :kilnCarBatchNo" +
                         "  Where KilnCarID = :pKilnCarID And AccountID = :pAccountID";
                // Loading sets the status to 0. It also clears IntoKilnTime, OutKilnTime and
                // UnloadingTime, so a reused car starts a fresh cycle without old timestamps. Only
                // this stage writes kilnCarBatchNo.
                parm = new OracleParameter[]
                {
                    new OracleParameter(":pKilnCarStatus", OracleDbType.Int32, 0, ParameterDirection.Input),
                    new OracleParameter(":pUpdateUserID", OracleDbType.Int32, sUserInfo.UserID,
                        ParameterDirection.Input),
                    new OracleParameter(":pKilnCarID", OracleDbType.Int32, kilnCarID, ParameterDirection.Input),
                    new OracleParameter(":pAccountID", OracleDbType.Int32, sUserInfo.AccountID,
                        ParameterDirection.Input),
                    new OracleParameter(":ProcedureID", OracleDbType.Int32, procedure.ProcedureID,
                        ParameterDirection.Input),
                    new OracleParameter(":ProcedureCode", OracleDbType.Varchar2, procedure.ProcedureCode,
                        ParameterDirection.Input),
                    new OracleParameter(":ProcedureName", OracleDbType.Varchar2, procedure.ProcedureName,
                        ParameterDirection.Input),
                    new OracleParameter(":ModelType", OracleDbType.Int32, procedure.ModelType,
                        ParameterDirection.Input),
                    new OracleParameter(":kilnCarBatchNo", OracleDbType.Varchar2, kilnCarBatchNo,
                        ParameterDirection.Input)
                };
                // ExecuteNonQuery returns the number of rows the UPDATE changed.
                intResult = oracleTrConn.ExecuteNonQuery(strSql, parm);
                // Exactly one row must match the car and account. Zero means no status row exists
                // for that car in this account, and more than one means duplicate rows; both cases
                // return the save-failure message.
                if (intResult != 1)
                {
                    // The common warning template is filled with the subject "窑车状态" and the action
                    // "保存". The transaction stays open, so rolling it back is the caller's job.
                    return string.Format(Messages.MSG_CMN_W001, "窑车状态", "保存");
                }
                #endregion
            }
            else if (pModelType == ProcedureModelType.In)
            {
                #region 入窑工序

                // 更新窑车所在工序
                strSql = " Update tp_pm_kilncarstatus Set KilnCarStatus = :pKilnCarStatus," +
                         "  IntoKilnTime = sysdate," +
                         "  UpdateUserID = :pUpdateUserID," +
                         "  ProcedureID = :ProcedureID," +
                         "  ProcedureCode = :ProcedureCode," +
                         "  ProcedureName = :ProcedureName," +
                         "  ModelType = :ModelType" +
                         "  Where KilnCarID = :pKilnCarID And AccountID = :pAccountID";
                // Into-kiln sets the status to 1 and stamps IntoKilnTime. LoadingTime and the
                // batch number set during loading are left as they are.
                parm = new OracleParameter[]
                {
                    new OracleParameter(":pKilnCarStatus", OracleDbType.Int32, 1, ParameterDirection.Input),
                    new OracleParameter(":pUpdateUserID", OracleDbType.Int32, sUserInfo.UserID,
                        ParameterDirection.Input),
                    new OracleParameter(":pKilnCarID", OracleDbType.Int32, kilnCarID, ParameterDirection.Input),
                    new OracleParameter(":pAccountID", OracleDbType.Int32, sUserInfo.AccountID,
                        ParameterDirection.Input),
                    new OracleParameter(":ProcedureID", OracleDbType.Int32, procedure.ProcedureID,
                        ParameterDirection.Input),
                    new OracleParameter(":ProcedureCode", OracleDbType.Varchar2, procedure.ProcedureCode,
                        ParameterDirection.Input),
                    new OracleParameter(":ProcedureName", OracleDbType.Varchar2, procedure.ProcedureName,
                        ParameterDirection.Input),
                    new OracleParameter(":ModelType", OracleDbType.Int32, procedure.ModelType,
                        ParameterDirection.Input)
                };
                // Same single-row rule as the loading branch: the car must already have a status
                // row for this account.
                intResult = oracleTrConn.ExecuteNonQuery(strSql, parm);
                if (intResult != 1)
                {
                    return string.Format(Messages.MSG_CMN_W001, "窑车状态", "保存");
                }

                #endregion
            }
            else if (pModelType == ProcedureModelType.Out)
            {
                #region 出窑工序

                // 更新窑车所在工序
                strSql = " Update tp_pm_kilncarstatus Set OutKilnTime = sysdate," +
                         "  UpdateUserID = :pUpdateUserID," +
                         "  ProcedureID = :ProcedureID," +
                         "  ProcedureCode = :ProcedureCode," +
                         "  ProcedureName = :ProcedureName," +
                         "  ModelType = :ModelType" +
                         "  Where KilnCarID = :pKilnCarID And AccountID = :pAccountID";
                // Out-of-kiln binds no status parameter, so KilnCarStatus keeps whatever the
                // into-kiln step wrote. Only OutKilnTime, the user and the procedure columns
                // change.
                parm = new OracleParameter[]
                {
                    new OracleParameter(":pUpdateUserID", OracleDbType.Int32, sUserInfo.UserID,
                        ParameterDirection.Input),
                    new OracleParameter(":pKilnCarID", OracleDbType.Int32, kilnCarID, ParameterDirection.Input),
                    new OracleParameter(":pAccountID", OracleDbType.Int32, sUserInfo.AccountID,
                        ParameterDirection.Input),
                    new OracleParameter(":ProcedureID", OracleDbType.Int32, procedure.ProcedureID,
                        ParameterDirection.Input),
                    new OracleParameter(":ProcedureCode", OracleDbType.Varchar2, procedure.ProcedureCode,
                        ParameterDirection.Input),
                    new OracleParameter(":ProcedureName", OracleDbType.Varchar2, procedure.ProcedureName,
                        ParameterDirection.Input),
                    new OracleParameter(":ModelType", OracleDbType.Int32, procedure.ModelType,
                        ParameterDirection.Input)
                };
                // A count other than one means the car and account pair did not identify exactly
                // one status row.
                intResult = oracleTrConn.ExecuteNonQuery(strSql, parm);
                if (intResult != 1)
                {
                    return string.Format(Messages.MSG_CMN_W001, "窑车状态", "保存");
                }

                #endregion
            }
            else if (pModelType == ProcedureModelType.Unloading)
            {
                #region 下料工序

                // 更新窑车所在工序状态为无任务
                strSql = " Update tp_pm_kilncarstatus Set KilnCarStatus = :pKilnCarStatus," +
                         "  UnloadingTime = sysdate," +
                         "  UpdateUserID = :pUpdateUserID," +
                         "  ProcedureID = :ProcedureID," +
                         "  ProcedureCode = :ProcedureCode," +
                         "  ProcedureName = :ProcedureName," +
                         "  ModelType = :ModelType" +
                         "  Where KilnCarID = :pKilnCarID And AccountID = :pAccountID";
                // Unloading returns the status to 0 and stamps UnloadingTime. Earlier timestamps
                // stay until the next loading clears them.
                parm = new OracleParameter[]
                {
                    new OracleParameter(":pKilnCarStatus", OracleDbType.Int32, 0, ParameterDirection.Input),
                    new OracleParameter(":pUpdateUserID", OracleDbType.Int32, sUserInfo.UserID,
                        ParameterDirection.Input),
                    new OracleParameter(":pKilnCarID", OracleDbType.Int32, kilnCarID, ParameterDirection.Input),
                    new OracleParameter(":pAccountID", OracleDbType.Int32, sUserInfo.AccountID,
                        ParameterDirection.Input),
                    new OracleParameter(":ProcedureID", OracleDbType.Int32, procedure.ProcedureID,
                        ParameterDirection.Input),
                    new OracleParameter(":ProcedureCode", OracleDbType.Varchar2, procedure.ProcedureCode,
                        ParameterDirection.Input),
                    new OracleParameter(":ProcedureName", OracleDbType.Varchar2, procedure.ProcedureName,
                        ParameterDirection.Input),
                    new OracleParameter(":ModelType", OracleDbType.Int32, procedure.ModelType,
                        ParameterDirection.Input)
                };
                // Same single-row check as the other stages.
                intResult = oracleTrConn.ExecuteNonQuery(strSql, parm);
                if (intResult != 1)
                {
                    return string.Format(Messages.MSG_CMN_W001, "窑车状态", "保存");
                }

                #endregion
            }
            // An empty string means success. Unlike the producer methods, which return null on
            // success, callers must test this result with string.IsNullOrEmpty or an equivalent.
            return string.Empty;
        }

        /// <summary>
        /// 检查窑车状态（是否可以继续执行？）
        /// </summary>
        /// <param name="oracleTrConn">数据库事务变量</param>
        /// <param name="pProcedureId">当前工序id</param>
        /// <param name="kilnCarCode">窑车</param>
        /// <param name="pModelType"></param>
        /// <param name="sUserInfo"></param>
        /// <param name="kilnCarStatus"></param>
        /// <returns></returns>
        private static string CheckKilnCarrStatus(IDBTransaction oracleTrConn,int pProcedureId, string kilnCarCode, int pModelType,
            SUserInfo sUserInfo,out string kilnCarStatus)
        {
            // The out value starts empty, so it stays empty for non-loading stages and whenever
            // the procedure reports an error.
            kilnCarStatus = string.Empty;
            // The code below reads parms[3] as the error text, so out_errMsg must stay at index 3
            // if entries are added or reordered. The out_result ref cursor supplies the row read
            // for the loading stage.
            OracleParameter[] parms =
            {
                new OracleParameter("in_accountID", OracleDbType.Int32, sUserInfo.AccountID,
                    ParameterDirection.Input),
                new OracleParameter("in_kilnCarCode", OracleDbType.NVarchar2, kilnCarCode, ParameterDirection.Input),
                new OracleParameter("in_modelType", OracleDbType.Int32, pModelType, ParameterDirection.Input),
                new OracleParameter("out_errMsg", OracleDbType.NVarchar2, 2000, null, ParameterDirection.Output),
                new OracleParameter("out_result", OracleDbType.RefCursor, ParameterDirection.Output),
                new OracleParameter("in_procedureid", OracleDbType.Int32, pProcedureId, ParameterDirection.Input),
                 new OracleParameter("in_UserID", OracleDbType.Int32, sUserInfo.UserID,ParameterDirection.Input)
            };
            // The result exposes Tables, and the out_result cursor is read back as its first
            // table.
            var result =
                oracleTrConn.ExecStoredProcedure("PRO_PM_CheckKilnCar", parms);

            // The literal text "null" and an empty value both count as no message, which means the
            // car passed the check. Example: Value "null" gives strResult "", and the status row
            // is then read.
            var strResult = parms[3].Value.ToString() == "null"
                ? string.Empty
                : parms[3].Value.ToString();
            if (string.IsNullOrEmpty(strResult))
            {
                // Only the loading stage reads the status. It comes from the first row of the
                // cursor, so an empty cursor would make Rows[0] throw.
                if (pModelType == (int) ProcedureModelType.Loading)
                {
                    kilnCarStatus = result.Tables[0].Rows[0]["KilnCarStatus"].ToString();
                }
            }
            // A non-empty string is the procedure's own reason, and the caller should stop
            // processing the car.
            return strResult;
        }

        /// <summary>
        /// 窑车添加生产员工
        /// </summary>
        /// <param name="oracleTrConn">数据库事务变量</param>
        /// <param name="accountDate">记账日期</param>
        /// <param name="productionDataID">生产记录流水ID</param>
        /// <param name="workUserID">生产人员ID</param>
        /// <param name="workUserCode">生产工号</param>
        /// <param name="sUserInfo">操作员信息</param>
        /// <param name="ClassesSettingID">班次ID</param>
        /// <returns>成功：null。失败：错误信息</returns>
        private static string AddProducer(IDBTransaction oracleTrConn, DateTime accountDate, int productionDataID,
            int workUserID, string workUserCode, SUserInfo sUserInfo,ref int? ClassesSettingID)
        {
            // The method either reuses the worker's existing shift setting for the accounting date
            // or creates the setting and its detail rows. In both cases the chosen ID goes back
            // through the ref parameter.
            string strSql;
            OracleParameter[] parm;
            // max() always returns one row, NULL when the worker has no valid setting for that
            // account and date. Several settings on one day collapse to the newest ID.
            strSql =
                "select max(ClassesSettingID) from tp_pc_classessetting where Valueflag =1 and AccountID = :accountID and UserID = :userID and AccountDate = :accountDate";
            parm = new[]
            {
                new OracleParameter(":accountID", OracleDbType.Int32, sUserInfo.AccountID,
                    ParameterDirection.Input),
                new OracleParameter(":userID", OracleDbType.Int32, workUserID, ParameterDirection.Input),
                new OracleParameter(":accountDate", OracleDbType.Date, accountDate, ParameterDirection.Input)
            };
            #region 生产员工入班次
            // strRepeat holds the highest existing setting ID as text, or nothing when none
            // exists.
            var strRepeat = oracleTrConn.GetSqlResultToStr(strSql, parm);
            // The ID stays 0 until the sequence supplies a real value.
            var intID = 0;
            // An empty result or 0 both mean the worker has no shift yet. Example: settings 101
            // and 107 exist for the date, so strRepeat is "107" and the else branch reuses 107.
            if (string.IsNullOrEmpty(strRepeat) || int.Parse(strRepeat) == 0)
            {
                // 生产工号没有入班次
                // 产生生产人员班次ID
                strSql = "select SEQ_PC_ClassesSetting_ID.nextval from dual";
                // The sequence value is fetched first so that the setting insert, the detail
                // insert and the ref parameter all carry the same ID.
                var result = oracleTrConn.GetSqlResultToStr(strSql, null);
                // An empty sequence result stops the method before any insert.
                if (!string.IsNullOrEmpty(result))
                {
                    intID = int.Parse(result);
                }
                else
                {
                    // This reports a failure with the generic barcode save message.
                    return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
                }
                // The ref value is set before the inserts. If a later insert fails, the caller
                // still receives this new ID along with the error message.
                ClassesSettingID = Convert.ToInt32(intID);
                // The setting row copies the user code, account and organization from the worker's
                // own TP_MST_User row, not from the operator's session. The create and update user
                // columns record the operator.
                strSql =
                    "insert into tp_pc_classessetting (ClassesSettingID,accountdate,  userid,  usercode,  accountid,  createuserid,  updateuserid,ORGANIZATIONID) select  :classesSettingID,  :accountdate,  USERID,  UserCode,  accountid, :createuserid, :updateuserid,ORGANIZATIONID from TP_MST_User where UserID = :userID";
                parm = new[]
                {
                    new OracleParameter(":classesSettingID", OracleDbType.Int32, intID, ParameterDirection.Input),
                    new OracleParameter(":accountDate", OracleDbType.Date, accountDate, ParameterDirection.Input),
                    new OracleParameter(":createuserid", OracleDbType.Int32, sUserInfo.UserID,
                        ParameterDirection.Input),
                    new OracleParameter(":updateuserid", OracleDbType.Int32, sUserInfo.UserID,
                        ParameterDirection.Input),
                    new OracleParameter(":userID", OracleDbType.Int32, workUserID, ParameterDirection.Input)
                };
                // The INSERT SELECT adds one row only when the worker exists in TP_MST_User.
                var intResult = oracleTrConn.ExecuteNonQuery(strSql, parm);
                // Zero rows means workUserID matched no user, and the method returns the
                // save-failure message.
                if (intResult != 1)
                {
                    return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
                }
                // 生产员工入班次
                strSql =
                    " insert into tp_pc_classesdetail (classessettingid, accountdate, userid, usercode, UJobsID, staffid, SJobsID, staffstatus, accountid, createuserid, updateuserid,Uorganizationid,Sorganizationid) select  :classessettingid, :accountdate, userStaff.Userid, :usercode, userStaff.Ujobsid, userStaff.Staffid, staff.Jobs, staff.staffstatus, :accountID, :createuserid, :updateuserid,user2.organizationid,staff.organizationid from TP_MST_UserStaff userStaff inner join tp_hr_staff staff on staff.staffid = userStaff.Staffid inner join tp_mst_user user2 on userStaff.userid = user2.userid where (staff.StaffStatus = 1 or staff.StaffStatus = 2) and staff.ValueFlag = 1 and staff.AccountID = :accountID and userStaff.UserID = :userID";
                // One detail row is created for each staff record linked to the user whose status
                // is 1 or 2, whose flag is valid and whose account matches. The SQL uses
                // :accountID twice, which is why the array lists that parameter twice.
                parm = new[]
                {
                    new OracleParameter(":classessettingid", OracleDbType.Int32, intID, ParameterDirection.Input),
                    new OracleParameter(":accountdate", OracleDbType.Date, accountDate, ParameterDirection.Input),
                    new OracleParameter(":usercode", OracleDbType.Varchar2, workUserCode, ParameterDirection.Input),
                    new OracleParameter(":accountID", OracleDbType.Int32, sUserInfo.AccountID,
                        ParameterDirection.Input),
                    new OracleParameter(":createuserid", OracleDbType.Int32, sUserInfo.UserID,
                        ParameterDirection.Input),
                    new OracleParameter(":updateuserid", OracleDbType.Int32, sUserInfo.UserID,
                        ParameterDirection.Input),
                    new OracleParameter(":accountID", OracleDbType.Int32, sUserInfo.AccountID,
                        ParameterDirection.Input),
                    new OracleParameter(":userID", OracleDbType.Int32, workUserID, ParameterDirection.Input)
                };
                // Several staff linked to one user ID produce several detail rows under the same
                // setting ID.
                intResult = oracleTrConn.ExecuteNonQuery(strSql, parm);
                // Only zero rows counts as failure, meaning the work code has no eligible staff.
                // The setting row inserted above is still pending in the transaction, so the
                // caller's rollback is what discards it.
                if (intResult == 0)
                {
                    // The message names the work code that has no configured production staff.
                    return string.Format(Messages.MSG_CMN_W007, "生产工号[" + workUserCode + "]没有配置生产员工");
                }
            }
            else
            {
                // An existing setting is reused as-is; no detail rows are added or checked.
                ClassesSettingID = int.Parse(strRepeat);
            }
            // Null signals success, matching the documented return contract.
            return null;

            #endregion
        }

        /// <summary>
        /// 窑车生成生产员工
        /// </summary>
        /// <param name="oracleTrConn">数据库事务变量</param>
        /// <param name="accountDate">记账日期</param>
        /// <param name="kilnCarDataID">窑车生产记录流水ID</param>
        /// <param name="workUserID">生产工号ID</param>
        /// <param name="sUserInfo">操作员信息</param>
        /// <returns>成功：null。失败：错误信息</returns>
        private static string AddKilnCarProducer(IDBTransaction oracleTrConn, DateTime accountDate,
            int kilnCarDataID, int workUserID, SUserInfo sUserInfo)
        {
            // The kiln-car production record gets one producer row per shift detail row of the
            // worker's newest valid setting on the accounting date.
            string strSql;
            OracleParameter[] parm;
            #region 窑车入生产员工

            // 班次ID中多人共享的情况下，需要特定处理
            strSql =
                "insert into TP_PM_KilnCarProducer (KilnCarDataID, staffid, userid, usercode, Ujobsid, staffstatus, Sjobsid, classessettingid ) select :kilnCarDataID, staffid, userid, usercode, Ujobsid, staffstatus, Sjobsid, classessettingid from tp_pc_classesdetail where ValueFlag = 1 and classessettingid = (select max(ClassesSettingID) from TP_PC_ClassesSetting where ValueFlag = 1 and AccountDate=:accountDate and UserID = :userID)";
            // The subquery applies the same newest-setting rule as AddProducer, so it picks up the
            // setting AddProducer created or reused. Every valid detail row under that setting is
            // copied, which is how several staff sharing one setting all become producers of the
            // car.
            parm = new[]
            {
                new OracleParameter(":kilnCarDataID", OracleDbType.Int32, kilnCarDataID, ParameterDirection.Input),
                new OracleParameter(":accountDate", OracleDbType.Date, accountDate, ParameterDirection.Input),
                new OracleParameter(":userID", OracleDbType.Int32, workUserID, ParameterDirection.Input)
            };

            // The result is the number of producer rows inserted, one per matching detail row.
            var intResult = oracleTrConn.ExecuteNonQuery(strSql, parm);
            // Zero means the worker has no valid setting or detail rows for that date. This
            // happens if AddProducer was not run first or found no eligible staff.
            if (intResult == 0)
            {
                // This reports the failure with the generic barcode save message.
                return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
            }
            // Null signals success, the same as AddProducer.
            return null;

            #endregion
        }
    }
}
