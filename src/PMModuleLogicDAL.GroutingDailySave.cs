/*
 * Saves new grouting daily reports and edits their detail rows in an Oracle database, using one
 * transaction per call. AddGroutingDaily handles each report in turn. It checks that the report's
 * user has a shift or valid staff, draws an ID from a sequence and inserts the report. It then
 * calls AddGroutingProducer, which books the producers from the user's shift and creates that
 * shift and its details first if none exists for the production date. After that it inserts the
 * report's detail rows and raises mould casting counters. UpdateGroutingDaily overwrites existing
 * detail rows under an OPTimeStamp match and, when a row's cast flag flips, moves the mould
 * counter and the counts of later records of that mould by one. Both methods commit only when
 * their row counts show work was done, roll back otherwise or on an exception, and disconnect
 * before leaving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Data;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.Service.CommonModuleLogic;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Oracle.DataAccess.Client;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{

    public partial class PMModuleLogicDAL
    {
        /// <summary>
        /// 注浆日报插入
        /// </summary>
        /// <param name="dailyEntityList"></param>
        /// <param name="dailyDetailList"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static int AddGroutingDaily(List<GroutingDailyEntity> dailyEntityList, List<GroutingDailyDetailEntity> dailyDetailList, SUserInfo user)
        {

            // iDaily is set, not summed, by each report insert, while iDialyDeatil and
            // iGMouldHistory add up over every report in the list; all three are tested together
            // once the loop ends.
            int iDaily = 0;//保存日报
            int iDialyDeatil = 0;
            // Receives AddGroutingProducer's answer for the current report and is overwritten for
            // each report; only a 0 has any effect.
            int result = 0;
            int iGMouldHistory = 0;
            // One transaction object carries every statement of this call, including those run
            // inside AddGroutingProducer, so any rollback also undoes the reports already saved
            // earlier in the same list.
            IDBTransaction oracleTrConn = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                // The catch and finally blocks test ConnState, so a failure inside Connect itself
                // skips the rollback rather than calling it on a connection that never opened.
                oracleTrConn.Connect();
                DataTable dt;

                // One builder is reused for every statement, and each use starts with Clear;
                // without it the previous SQL text would be left in front of the next statement.
                StringBuilder strSql = new StringBuilder();
                //生产日期
                DateTime accountDate = CommonModuleLogic.CommonModuleLogic.GetAccountDate(oracleTrConn, user);

                // Reports are processed in list order, and an early return for any report discards
                // all reports before it in the same call, because they share the uncommitted
                // transaction.
                foreach (GroutingDailyEntity daily in dailyEntityList)
                {
                    strSql.Clear();
                    // Looks for any shift set by the report's user on the report's day. The window
                    // runs from GroutingDate to 23:59:59 on that date: a GroutingDate of the 10th
                    // at 00:00 matches AccountDate values from the 10th 00:00:00 to the 10th
                    // 23:59:59, while a GroutingDate that carries a time of day starts the window
                    // at that time.
                    strSql.Append(@"select * from TP_PC_ClassesSetting 
                                       where AccountID =:accountID 
                                       and AccountDate>=:AccountDateStart 
                                       and AccountDate<=:AccountDateEnd 
                                       and UserId=:UserId
                                       Order by ClassesSettingID");


                    OracleParameter[] parms = new OracleParameter[]
                    {
                    new OracleParameter(":accountID",OracleDbType.Int32,
                            user.AccountID,ParameterDirection.Input),
                    new OracleParameter(":AccountDateStart",OracleDbType.Date,
                                     Convert.ToDateTime(daily.GroutingDate),ParameterDirection.Input),
                    new OracleParameter(":AccountDateEnd",OracleDbType.Date,
                                     Convert.ToDateTime(daily.GroutingDate).AddHours(23).AddMinutes(59).AddSeconds(59),ParameterDirection.Input),
                    new OracleParameter(":UserId",OracleDbType.Varchar2,
                                     daily.UserID,ParameterDirection.Input)
                    };

                    // Only the row count of this result is used below; the shift rows themselves
                    // are not read.
                    dt = oracleTrConn.GetSqlResultToDt(strSql.ToString(), parms);
                    // A back-dated report needs a shift already set for that day; one cannot be
                    // created after the fact here, so the save is refused with -50001.
                    if (Convert.ToDateTime(daily.GroutingDate) < accountDate)
                    {
                        if (dt.Rows.Count == 0)
                        {
                            oracleTrConn.Rollback();
                            // Disconnecting before the return leaves the finally block with a
                            // closed connection, so it does nothing more on this path.
                            oracleTrConn.Disconnect();
                            // This value differs from the other failure answers of the method: 0
                            // for a failed producer booking or an empty save, and the negated user
                            // ID for a user without valid staff.
                            return -50001;
                        }
                    }
                    else
                    {
                        // For today or later, a missing shift is allowed as long as the user is
                        // linked to at least one valid staff member in status 1 or 2, because
                        // AddGroutingProducer will then build the shift from those staff.
                        if (dt.Rows.Count == 0)
                        {
                            strSql.Clear();
                            // Valid staff means ValueFlag 1 and StaffStatus 1 or 2, reached
                            // through the user-to-staff link table. AddGroutingProducer uses the
                            // same conditions when it copies staff into a new shift detail, but it
                            // also limits them to the current account, which this query does not
                            // do.
                            strSql.Append("select * from tp_hr_staff where staffid in" +
                                          "(select staffid from tp_mst_userstaff where userid=:UserId) and valueflag=1 and (staffstatus=1 or staffstatus=2)");

                            OracleParameter[] parmsHr = new OracleParameter[]
                            {
                            new OracleParameter(":UserId",OracleDbType.Int32,
                                             daily.UserID,ParameterDirection.Input)
                            };
                            // Only the row count of dtHr is used, to tell whether the user has any
                            // valid staff at all.
                            DataTable dtHr = oracleTrConn.GetSqlResultToDt(strSql.ToString(), parmsHr);
                            if (dtHr.Rows.Count == 0)
                            {
                                oracleTrConn.Rollback();
                                oracleTrConn.Disconnect();
                                // The negated user ID tells the caller which user has no staff;
                                // this assumes user IDs are positive so the value cannot collide
                                // with a row count.
                                return -Convert.ToInt32(daily.UserID);
                            }
                        }
                    }

                    //注浆日报Maxid 
                    strSql.Clear();
                    // The report ID is drawn from the sequence before the insert so that the
                    // producer rows and detail rows can refer to it. Oracle does not hand back
                    // sequence values on rollback, so a refused or failed save leaves gaps in the
                    // IDs.
                    strSql.Append(@"select SEQ_PM_GroutingDaily_ID.nextval from dual");
                    // The sequence value comes back as text; if Convert.ToInt32 cannot read it as
                    // a number it throws, and the catch block rolls back the whole call.
                    int iGroutingDailyMaxID = Convert.ToInt32(
                                                oracleTrConn.GetSqlResultToStr(strSql.ToString(), null));

                    #region Add Daily
                    //注浆日报插入
                    strSql.Clear();
                    // The column list and the values list below must keep the same order.
                    // CreateTime, UpdateTime and OPTimeStamp take the database's sysdate rather
                    // than a bound value.
                    strSql.Append(@"Insert into TP_PM_GroutingDaily");
                    strSql.Append(@" (GroutingDailyID,GroutingLineID,GroutingLineCode,GroutingLineName,GroutingDate,UserID,UserCode,");
                    strSql.Append(@" MouldQuantity,GMouldTypeID,CanManyTimes,Remarks,AccountID,ValueFlag,CreateTime,");
                    strSql.Append(@" CreateUserID,UpdateTime,UpdateUserID,OPTimeStamp)");

                    strSql.Append(@" values(:GroutingDailyID,:GroutingLineID,:GroutingLineCode,:GroutingLineName,:GroutingDate,:UserID,:UserCode,");
                    strSql.Append(@" :MouldQuantity,:GMouldTypeID,:CanManyTimes,:Remarks,:AccountID,:ValueFlag,sysdate,");
                    strSql.Append(@" :CreateUserID,sysdate,:UpdateUserID,sysdate)");

                    // AccountID and the creating and updating user come from the signed-in user,
                    // while UserID and UserCode come from the report, so the two user IDs stored
                    // on the row can differ.
                    OracleParameter[] parm = new OracleParameter[]
                    {
                    new OracleParameter(":GroutingDailyID",OracleDbType.Int32,
                                     iGroutingDailyMaxID,ParameterDirection.Input),
                    new OracleParameter(":GroutingLineID",OracleDbType.Int32,
                                     daily.GroutingLineID,ParameterDirection.Input),
                    new OracleParameter(":GroutingLineCode",OracleDbType.Varchar2,
                                     daily.GroutingLineCode,ParameterDirection.Input),
                    new OracleParameter(":GroutingLineName",OracleDbType.Varchar2,
                                     daily.GroutingLineName,ParameterDirection.Input),
                    new OracleParameter(":GroutingDate",OracleDbType.Date,
                                     daily.GroutingDate,ParameterDirection.Input),
                    new OracleParameter(":UserID",OracleDbType.Int32,
                                     daily.UserID,ParameterDirection.Input),
                    new OracleParameter(":UserCode",OracleDbType.Varchar2,
                                     daily.UserCode,ParameterDirection.Input),
                    new OracleParameter(":MouldQuantity",OracleDbType.Int32,
                                     daily.MouldQuantity,ParameterDirection.Input),
                    new OracleParameter(":GMouldTypeID",OracleDbType.Int32,
                                     daily.GMouldTypeID,ParameterDirection.Input),
                    new OracleParameter(":CanManyTimes",OracleDbType.Int32,
                                     daily.CanManyTimes,ParameterDirection.Input),
                    new OracleParameter(":Remarks",OracleDbType.Varchar2,
                                     daily.Remarks,ParameterDirection.Input),
                    new OracleParameter(":AccountID",OracleDbType.Int32,
                                     user.AccountID,ParameterDirection.Input),
                    new OracleParameter(":ValueFlag",OracleDbType.Int32,
                                     daily.ValueFlag,ParameterDirection.Input),
                    new OracleParameter(":CreateUserID",OracleDbType.Int32,
                                     user.UserID,ParameterDirection.Input),
                    new OracleParameter(":UpdateUserID",OracleDbType.Int32,
                                     user.UserID,ParameterDirection.Input)
                    
                    };
                    // A single-row insert yields 1 here. Because the value is assigned and not
                    // added, the last report of the list decides what iDaily holds after the loop.
                    iDaily = oracleTrConn.ExecuteNonQuery(strSql.ToString(), parm);
                    #endregion

                    // A report whose producers can't be booked is not kept.
                    result = AddGroutingProducer(oracleTrConn, accountDate, iGroutingDailyMaxID, Convert.ToInt32(daily.UserID), user);
                    // AddGroutingProducer answers 1 on success and 0 when any of its steps finds
                    // nothing to write. A 0 discards every report of this call, not only the
                    // current one.
                    if (result == 0)
                    {
                        oracleTrConn.Rollback();
                        oracleTrConn.Disconnect();
                        return 0;
                    }

                    #region GroutingDailyDetail

                    //注浆日报Detail插入
                    for (int i = 0; i < dailyDetailList.Count; i++)
                    {
                        // Detail rows for all lines arrive in one list; only those of the current
                        // report's line are attached to it, and rows whose line has no report are
                        // never saved.
                        if (dailyDetailList[i].GroutingLineID != daily.GroutingLineID)
                        {
                            // The whole detail list is scanned once per report. If two reports in
                            // the list share a line, each of them receives every detail row of
                            // that line.
                            continue;
                        }

                        strSql.Clear();
                        strSql.Append(@"select SEQ_PM_GroutingDailyD_ID.nextval from dual");
                        // Each saved detail row takes its own sequence value; rows skipped by the
                        // line filter draw none.
                        int iGroutingDailyDetailMaxID = Convert.ToInt32(oracleTrConn.GetSqlResultToStr(strSql.ToString(), null));

                        #region 注浆日报Detail插入
                        strSql.Clear();

                        // dailyDetailSave and dailyDetailList[i] refer to the same entity. The
                        // insert takes most values from it, but UserID and UserCode from the
                        // parent report, and ValueFlag is fixed at 1.
                        GroutingDailyDetailEntity dailyDetailSave = dailyDetailList[i];

                        strSql.Append("Insert into TP_PM_GroutingDailyDetail");
                        strSql.Append(" (GroutingDailyDetailID,GroutingDailyID,GroutingLineID,GroutingLineCode,GroutingLineName,GroutingLineDetailID,UserID,UserCode,");
                        strSql.Append(" GroutingDate,GroutingMouldCode,MouldCode,GoodsID,GoodsCode,GoodsName,GMouldStatus,GroutingCount,GroutingFlag,");
                        strSql.Append(" NoGroutingRreason,Remarks,AccountID,ValueFlag,CreateTime,CreateUserID,UpdateTime,UpdateUserID,OPTimeStamp)");
                        strSql.Append(" values(:GroutingDailyDetailID,:GroutingDailyID,:GroutingLineID,:GroutingLineCode,:GroutingLineName,:GroutingLineDetailID,:UserID,:UserCode,");
                        strSql.Append(" :GroutingDate,:GroutingMouldCode,:MouldCode,:GoodsID,:GoodsCode,:GoodsName,:GMouldStatus,:GroutingCount,:GroutingFlag,");
                        // OPTimeStamp and CreateTime set here by sysdate are what
                        // UpdateGroutingDaily later relies on: it matches OPTimeStamp to detect a
                        // concurrent change, and it compares CreateTime to order rows that share a
                        // date.
                        strSql.Append(" :NoGroutingRreason,:Remarks,:AccountID,:ValueFlag,sysdate,:CreateUserID,sysdate,:UpdateUserID,sysdate)");
                        OracleParameter[] parmDaliyDetail = new OracleParameter[]
                        {
                        new OracleParameter(":GroutingDailyDetailID",OracleDbType.Int32,
                                         iGroutingDailyDetailMaxID,ParameterDirection.Input),
                         new OracleParameter(":GroutingDailyID",OracleDbType.Int32,
                                         iGroutingDailyMaxID,ParameterDirection.Input),
                        new OracleParameter(":GroutingLineID",OracleDbType.Int32,
                                         dailyDetailSave.GroutingLineID,ParameterDirection.Input),
                        new OracleParameter(":GroutingLineCode",OracleDbType.Varchar2,
                                         dailyDetailSave.GroutingLineCode,ParameterDirection.Input),
                        new OracleParameter(":GroutingLineName",OracleDbType.Varchar2,
                                         dailyDetailSave.GroutingLineName,ParameterDirection.Input),
                        new OracleParameter(":GroutingLineDetailID",OracleDbType.Int32,
                                         dailyDetailSave.GroutingLineDetailID,ParameterDirection.Input),
                         new OracleParameter(":UserID",OracleDbType.Int32,
                                         daily.UserID,ParameterDirection.Input),
                        new OracleParameter(":UserCode",OracleDbType.Varchar2,
                                         daily.UserCode,ParameterDirection.Input),
                         new OracleParameter(":GroutingDate",OracleDbType.Date,
                                         dailyDetailSave.GroutingDate,ParameterDirection.Input),
                        new OracleParameter(":GroutingMouldCode",OracleDbType.Varchar2,
                                         dailyDetailSave.GroutingMouldCode,ParameterDirection.Input),
                        new OracleParameter(":MouldCode",OracleDbType.Varchar2,
                                         dailyDetailSave.MouldCode,ParameterDirection.Input),
                        new OracleParameter(":GoodsID",OracleDbType.Int32,
                                         dailyDetailSave.GoodsID,ParameterDirection.Input),
                        new OracleParameter(":GoodsCode",OracleDbType.Varchar2,
                                         dailyDetailSave.GoodsCode,ParameterDirection.Input),
                        new OracleParameter(":GoodsName",OracleDbType.Varchar2,
                                         dailyDetailSave.GoodsName,ParameterDirection.Input),
                        new OracleParameter(":GMouldStatus",OracleDbType.Int32,
                                         dailyDetailSave.GMouldStatus,ParameterDirection.Input),
                         new OracleParameter(":GroutingCount",OracleDbType.Int32,
                                         dailyDetailSave.GroutingCount,ParameterDirection.Input),
                        new OracleParameter(":GroutingFlag",OracleDbType.Int32,
                                         dailyDetailSave.GroutingFlag,ParameterDirection.Input),
                                         new OracleParameter(":NoGroutingRreason",OracleDbType.Int32,
                                         dailyDetailSave.NoGroutingRreason,ParameterDirection.Input),
                        new OracleParameter(":Remarks",OracleDbType.Varchar2,
                                         dailyDetailSave.Remarks,ParameterDirection.Input),
                         new OracleParameter(":AccountID",OracleDbType.Int32,
                                         user.AccountID,ParameterDirection.Input),
                        new OracleParameter(":ValueFlag",OracleDbType.Int32,
                                         1,ParameterDirection.Input),
                        new OracleParameter(":CreateUserID",OracleDbType.Int32,
                                         user.UserID,ParameterDirection.Input),
                           new OracleParameter(":UpdateUserID",OracleDbType.Int32,
                                         user.UserID,ParameterDirection.Input)
                        };
                        // Summed over every detail row of every report, so one inserted row
                        // anywhere in the call is enough to satisfy the detail part of the final
                        // check.
                        iDialyDeatil += oracleTrConn.ExecuteNonQuery(strSql.ToString(), parmDaliyDetail);
                        #endregion

                        #region 更新 GroutingLineDetailID 或者 GMouldHistoryID的信息

                        // Only rows marked as cast raise a mould counter; rows not cast are stored
                        // without touching any count.
                        if (dailyDetailList[i].GroutingFlag == 1)
                        {
                            // A mould on its own line is counted in TP_PC_GroutingLineDetail; a
                            // mould used away from its line is counted in TP_PC_GMouldHistory.
                            if (dailyDetailList[i].isBetweenGroutingLineDetail == false)
                            {
                                #region 整理线模具

                                //更新 GroutingLineDetailID 的 注浆次数   
                                strSql.Clear();
                                // The counter row is found by GroutingLineDetailID together with
                                // MouldCode; if no row has that pair, the update changes nothing
                                // and adds 0 to iGMouldHistory.
                                strSql.Append(" update TP_PC_GroutingLineDetail");
                                strSql.Append(" set GroutingCount=GroutingCount + 1");
                                strSql.Append(" where GroutingLineDetailID = :GroutingLineDetailID");
                                strSql.Append(" and MouldCode = :MouldCode");
                                #endregion
                            }
                            else
                            {
                                #region 非所属整理线模具
                                strSql.Clear();
                                // This table is chosen only from the client-supplied
                                // isBetweenGroutingLineDetail flag, not by looking the mould up,
                                // so a wrong flag updates no row here and the count is simply not
                                // raised.
                                strSql.Append(" update TP_PC_GMouldHistory");
                                strSql.Append(" set GroutingCount=GroutingCount + 1");
                                strSql.Append(" where GroutingLineDetailID = :GroutingLineDetailID");
                                strSql.Append(" and MouldCode = :MouldCode");
                                #endregion
                            }

                            // One parameter set serves whichever of the two UPDATE texts was
                            // built, because both use the same two placeholders.
                            OracleParameter[] parmMould = new OracleParameter[]
                            {
                            new OracleParameter(":GroutingLineDetailID",OracleDbType.Int32,
                                             dailyDetailList[i].GroutingLineDetailID,ParameterDirection.Input),
                            new OracleParameter(":MouldCode",OracleDbType.Varchar2,
                                             dailyDetailList[i].MouldCode,ParameterDirection.Input)
                            };
                            // Example: a call whose detail rows are all cast but whose
                            // GroutingLineDetailID and MouldCode pairs match no counter row leaves
                            // this total at 0, and the final check then rolls everything back.
                            iGMouldHistory += oracleTrConn.ExecuteNonQuery(strSql.ToString(), parmMould);

                           

                            // When the report is entered between existing records, every later
                            // detail row of this mould already holds a count that missed this
                            // casting, so each one is raised by 1.
                            if (dailyDetailList[i].isBetweenData == true)
                            {
                                //更新 比当前录入日期大的数据  的注浆次数 
                                strSql.Clear();
                                // Example: a mould cast on the 10th with isBetweenData set raises
                                // its rows dated the 11th and 12th, say from 5 and 6 to 6 and 7.
                                // Other rows of that mould on the 10th, including the row just
                                // inserted, keep their count, because only strictly later dates
                                // match and CreateTime plays no part here.
                                strSql.Append(" update TP_PM_GroutingDailyDetail");
                                strSql.Append(" set GroutingCount = GroutingCount+1");
                                strSql.Append(" where GroutingDate > :GroutingDate");
                                strSql.Append(" and MouldCode = :MouldCode");

                                OracleParameter[] parmLater = new OracleParameter[]
                                {
                                new OracleParameter(":GroutingDate",OracleDbType.Date,
                                                 dailyDetailList[i].GroutingDate,ParameterDirection.Input),
                                new OracleParameter(":MouldCode",OracleDbType.Varchar2,
                                                 dailyDetailList[i].MouldCode,ParameterDirection.Input)
                                };
                                // The rows changed here are not counted, so they have no say in
                                // whether the call commits.
                                oracleTrConn.ExecuteNonQuery(strSql.ToString(), parmLater);
                            }
                        }
                        #endregion

                    }

                #endregion
                }

                // The save is kept only if at least one report, one detail row and one mould-count
                // update took place, summed over all reports; a day where no mould was cast is
                // therefore rolled back and the method answers 0.
                if (iDaily == 0 || iDialyDeatil == 0 || iGMouldHistory == 0)
                {
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                    return 0;
                }
                else
                {
                    // The commit makes all reports, shifts, producers, detail rows and counter
                    // changes of this call visible together.
                    oracleTrConn.Commit();
                    oracleTrConn.Disconnect();
                }
                
            }
            catch (Exception e)
            {
                // An exception can come from Connect itself or from any statement, so the state is
                // checked before rolling back.
                if (oracleTrConn.ConnState == ConnectionState.Open)
                {
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                }

                // The caller receives the exception, and this path returns no value.
                throw e;
            }
            finally
            {
                // Both the normal path and the catch block already disconnect, so this acts only
                // if the connection is still open afterwards, for example when the rollback in the
                // catch block throws.
                if (oracleTrConn.ConnState == ConnectionState.Open)
                    oracleTrConn.Disconnect();
            }
            // Returns the rows affected by the last report insert, not a total over all reports.
            return iDaily;
        }

        //添加注浆日报对应的生产人员
        private static int AddGroutingProducer(IDBTransaction oracleTrConn, DateTime accountDate, int groutingDailyID,int dailyUserID, SUserInfo sUserInfo) {
            // Counts active shift detail rows for the user on accountDate by equality, so a stored
            // AccountDate with a different time of day is not counted. Producers are booked for
            // the production date passed in, not for the report's own GroutingDate.
            string strSql = "select count(ClassesSettingID) from TP_PC_ClassesDetail where Valueflag =1 and AccountID = :accountID and UserID = :userID and AccountDate = :accountDate";
            // These parameters are built from name and value only, so the Oracle type is inferred
            // from the .NET value.
            OracleParameter[] parms = new OracleParameter[]
            {
                    new OracleParameter(":accountID",sUserInfo.AccountID),
                    new OracleParameter(":userID",dailyUserID),
                    new OracleParameter(":accountDate",accountDate),

            };

             // A null or empty result is treated below the same as a count of 0, which leads to a
             // new shift being created.
             String countStr = oracleTrConn.GetSqlResultToStr(strSql,parms);

             //有班次明细计数大于0，也就是有班次检测人
             int ClassesSettingID = 0;

             // A new shift ID is drawn even when a shift already exists; it is then unused, as the
             // producer rows take the shift ID of the detail rows they are copied from.
             strSql = "select SEQ_PC_ClassesSetting_ID.nextval from dual";
             // An empty result from the sequence query ends the booking with 0 before anything has
             // been written.
             string strClassesSettingID = oracleTrConn.GetSqlResultToStr(strSql, null);
             if (!String.IsNullOrEmpty(strClassesSettingID))
             {
                 // int.Parse throws on text that is not a number; the exception reaches
                 // AddGroutingDaily's catch block, which rolls back.
                 ClassesSettingID = int.Parse(strClassesSettingID);
             }
             else
             {
                 return 0;
             }


            //没有班次则创建班次与班次检测人
             if (String.IsNullOrEmpty(countStr) || int.Parse(countStr) == 0)
             {
                 //插入班次
                 strSql = @"insert into tp_pc_classessetting
                 (ClassesSettingID,accountdate,  userid,  usercode,  accountid,  createuserid,  updateuserid) 
                  select :ClassesSettingID, :accountdate,  USERID,  UserCode,  accountid, :createuserid, :updateuserid from TP_MST_User where UserID = :userID";
                 // The shift row takes its user ID, user code and account from TP_MST_User rather
                 // than from the report.
                 parms = new OracleParameter[]
                {
                        new OracleParameter(":ClassesSettingID",ClassesSettingID),
                        new OracleParameter(":accountdate",accountDate),
                        new OracleParameter(":createuserid",sUserInfo.UserID),
                        new OracleParameter(":updateuserid",sUserInfo.UserID),
                        new OracleParameter(":userID",dailyUserID)
                };

                 int i = oracleTrConn.ExecuteNonQuery(strSql, parms);
                 // The shift insert copies from TP_MST_User, so an unknown user inserts no row and
                 // producer booking stops here.
                 if (i != 1) {
                     return 0;
                 }

                 //插入班次明细
                 strSql = @" insert into tp_pc_classesdetail
 (classessettingid, accountdate, userid, usercode, UJobsID, staffid,
  SJobsID, staffstatus, accountid, createuserid, updateuserid)
 select  :classessettingid, :accountdate, tuser.Userid, tuser.usercode, userStaff.Ujobsid, userStaff.Staffid, 
        staff.Jobs, staff.staffstatus, :accountID, :createuserid, :updateuserid
    from TP_MST_UserStaff userStaff
 inner join tp_hr_staff staff on staff.staffid = userStaff.Staffid 
 inner join TP_MST_User tuser on tuser.userid = userStaff.userid
   where (staff.StaffStatus = 1 or staff.StaffStatus = 2) and staff.ValueFlag = 1 and staff.AccountID = :accountID and userStaff.UserID = :userID";
                 // The array lists :accountID twice, matching the two places it appears in the SQL
                 // text.
                 parms = new OracleParameter[]
                {
                        new OracleParameter(":classessettingid",OracleDbType.Int32,ClassesSettingID,ParameterDirection.Input),
                        new OracleParameter(":accountdate",OracleDbType.Date,accountDate,ParameterDirection.Input),
                        new OracleParameter(":accountID",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input),
                        new OracleParameter(":createuserid",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input),
                        new OracleParameter(":updateuserid",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input),
                        new OracleParameter(":accountID",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input),
                        new OracleParameter(":userID",OracleDbType.Int32,dailyUserID,ParameterDirection.Input)
                };

                 // Writes one shift detail row for each valid staff member of the current account
                 // linked to the user, copying that staff member's job and status as they stand
                 // now.
                 i = oracleTrConn.ExecuteNonQuery(strSql, parms);

                 // Zero rows means the user has no qualifying staff in this account. Booking stops
                 // before any producer row exists, even though the shift row was already inserted;
                 // the caller's rollback removes it.
                 if (i <= 0) {
                     return 0;
                 }
             }


            #region 插入GroutingProducer
              // Producers are copied from the active details of the highest active shift ID for
              // the user on accountDate. When several shifts exist, the highest-numbered one is
              // used, whether it was just created above or already existed. StaffCode and UserCode
              // are read from the current master rows.
              strSql = @"insert into TP_PM_GroutingProducer
  (GroutingDailyID, StaffID, StaffCode, StaffStatus, UserID, UserCode, UJobsID, SJobsID, classessettingid )
  select :GroutingDailyID, classes.staffid, staff.staffcode, staff.staffstatus, classes.userid, muser.usercode, classes.Ujobsid, classes.Sjobsid, classes.classessettingid
   from tp_pc_classesdetail classes
  inner join TP_HR_Staff staff on classes.staffid = staff.staffid
   inner join TP_MST_User muser  on classes.userid = muser.userid
 where classes.ValueFlag = 1 and classes.classessettingid = (select max(ClassesSettingID) from TP_PC_ClassesSetting where ValueFlag = 1 and AccountDate=:accountDate and UserID = :userID)";

             parms = new OracleParameter[]{
           new OracleParameter(":GroutingDailyID",groutingDailyID),
           new OracleParameter(":accountDate",accountDate),
           new OracleParameter(":userID",dailyUserID)
   };
              // No producer rows, for example when the chosen shift has no active details or no
              // active shift exists, yields 0, and AddGroutingDaily then rolls back the whole
              // call.
              int result = oracleTrConn.ExecuteNonQuery(strSql, parms);

              if (result == 0)
              {
                  return 0;
              }
            #endregion
              // 1 only says that at least one producer row was inserted; the actual number is not
              // passed on.
              return 1;
        }

        /// <summary>
        /// 更改注浆日记
        /// </summary>
        /// <param name="dailyDetailList">更改参数</param>
        /// <param name="user">当前用户</param>
        /// <returns></returns>
        public static int UpdateGroutingDaily(List<GroutingDailyDetailEntity> dailyDetailList, SUserInfo user)
        {
            int iDaily = 0;//保存日报
            int iGMouldHistory = 0;//注浆次数要加1的个数
            // Every detail update and counter change of this call runs in this one transaction, so
            // they are committed or rolled back together.
            IDBTransaction oracleTrConn = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                oracleTrConn.Connect();
                StringBuilder strSql = new StringBuilder();
                //有更改明细的情况
                {
                    // An empty list leaves iDaily at 0, which leads to a rollback and a return of
                    // 0.
                    foreach (GroutingDailyDetailEntity dailyDetail in dailyDetailList)
                    {
                        #region 更新Daily详细

                        strSql.Clear();
                        // GroutingCount is replaced by the client's value, bound as Double; the
                        // corrections to later records below are separate statements that use +1
                        // or -1.
                        strSql.Append("update TP_PM_GroutingDailyDetail");
                        strSql.Append(" set GroutingCount=:GroutingCount,");
                        strSql.Append(" GroutingFlag=:GroutingFlag,");
                        strSql.Append(" Remarks=:Remarks");
                        if (dailyDetail.NoGroutingRreason != null)
                        {
                            // NoGroutingRreason is concatenated into the SQL text rather than
                            // bound, so the statement text changes with each value; an explicit
                            // null is written when the entity carries none, so clearing the reason
                            // on the client clears it in the table.
                            strSql.Append(",NoGroutingRreason=" + dailyDetail.NoGroutingRreason);
                        }
                        else
                        {
                            strSql.Append(",NoGroutingRreason=null");
                        }
                        // The OPTimeStamp match is an optimistic lock: if another save changed the
                        // row since it was read, no row matches, nothing is updated and iDaily
                        // does not grow for that row.
                        strSql.Append(" where GroutingDailyDetailID=:GroutingDailyDetailID and OPTimeStamp=:OPTimeStamp ");
                        OracleParameter[] parms = new OracleParameter[]
                        {
                        new OracleParameter(":GroutingCount",OracleDbType.Double,
                            dailyDetail.GroutingCount,ParameterDirection.Input),
                        new OracleParameter(":GroutingFlag",OracleDbType.Int32,
                            dailyDetail.GroutingFlag,ParameterDirection.Input),
                        new OracleParameter(":Remarks",OracleDbType.Varchar2,
                            dailyDetail.Remarks,ParameterDirection.Input),
                        new OracleParameter(":GroutingDailyDetailID",OracleDbType.Int32,dailyDetail.GroutingDailyDetailID,
                                             ParameterDirection.Input),
                        new OracleParameter(":OPTimeStamp",OracleDbType.TimeStamp,
                            dailyDetail.OPTimeStamp,ParameterDirection.Input),
                    };

                        // iDetail is 1 when the row exists and still carries the OPTimeStamp the
                        // client read, and 0 when the row is missing or has changed since.
                        int iDetail = oracleTrConn.ExecuteNonQuery(strSql.ToString(), parms);
                        iDaily += iDetail;

                        #endregion

                        #region 更新GroutingLineDetail或者GMouldHistory

                        // Mould and later-record counts move only when the flag actually changed
                        // and the row itself was updated; re-saving a row with the same flag, or a
                        // row changed since it was read, leaves all counts alone.
                        if (dailyDetail.GroutingFlagIsChange == true && iDetail > 0)
                        {
                            //新的状态标记为该次注浆
                            if (dailyDetail.GroutingFlag == 1)
                            { //更新 GroutingLineDetailID 或 GMouldHistory 的注浆次数   
                                // iType records whether either counter table changed for this row,
                                // and it alone decides whether later records are corrected.
                                int iType = 0;
                                strSql.Clear();
                                strSql.Append(" update TP_PC_GroutingLineDetail");
                                strSql.Append(" set GroutingCount=GroutingCount + 1");
                                strSql.Append(" where GroutingLineDetailID = :GroutingLineDetailID");
                                strSql.Append(" and MouldCode = :MouldCode");

                                OracleParameter[] parmLine = new OracleParameter[]
                                {
                                new OracleParameter(":GroutingLineDetailID",OracleDbType.Int32,
                                    dailyDetail.GroutingLineDetailID,ParameterDirection.Input),
                                new OracleParameter(":MouldCode",OracleDbType.Varchar2,
                                    dailyDetail.MouldCode,ParameterDirection.Input)
                                };
                                // The line-detail table is tried first; a zero row count means the
                                // mould is not on this line's detail, so the same change is
                                // applied to TP_PC_GMouldHistory instead.
                                iType = oracleTrConn.ExecuteNonQuery(strSql.ToString(), parmLine);
                                // If neither table has the pair, iType stays 0 and no later record
                                // changes, although the detail row's own flag and count have
                                // already been updated above.
                                if (iType == 0)
                                {
                                    #region
                                    strSql.Clear();
                                    strSql.Append(" update TP_PC_GMouldHistory");
                                    strSql.Append(" set GroutingCount=GroutingCount +1");
                                    strSql.Append(" where GroutingLineDetailID = :GroutingLineDetailID");
                                    strSql.Append(" and MouldCode = :MouldCode");

                                    OracleParameter[] parmHistory = new OracleParameter[]
                                    {
                                    new OracleParameter(":GroutingLineDetailID",OracleDbType.Int32,
                                        dailyDetail.GroutingLineDetailID,ParameterDirection.Input),
                                    new OracleParameter(":MouldCode",OracleDbType.Varchar2,
                                        dailyDetail.MouldCode,ParameterDirection.Input)
                                    };
                                    iType = oracleTrConn.ExecuteNonQuery(strSql.ToString(), parmHistory);
                                    #endregion
                                }

                                // Later records are corrected only when some mould counter was
                                // changed, so the daily rows and the mould counter move together
                                // or not at all for this row.
                                if (iType > 0)
                                {
                                    //更新 比当前录入日期大的数据  的注浆次数 
                                    
                                    strSql.Clear();
                                    strSql.Append(" update TP_PM_GroutingDailyDetail");
                                    strSql.Append(" set GroutingCount=GroutingCount+1");
                                    // Only rows of the same MouldCode are adjusted, whatever their
                                    // line or user. The edited row has the same date and
                                    // CreateTime as itself, so it never matches its own condition.
                                    strSql.Append(" where MouldCode= :MouldCode");
                                    // "Later" means a later casting date, or the same date with a
                                    // later CreateTime. Example: a row for the 10th created at
                                    // 09:00 turned to cast also raises the 11th and a 10th row
                                    // created at 14:00, but not one created at 08:00.
                                    strSql.Append(" and (GroutingDate > :GroutingDateAfter");
                                    strSql.Append(" or (GroutingDate = :GroutingDateSame ");
                                    strSql.Append(" and CreateTime > :CreateTime))");

                                    OracleParameter[] parmLater = new OracleParameter[]
                                    {
                                    new OracleParameter(":MouldCode",OracleDbType.Varchar2,
                                        dailyDetail.MouldCode,ParameterDirection.Input),
                                    new OracleParameter(":GroutingDateAfter",OracleDbType.Date,
                                        dailyDetail.GroutingDate,ParameterDirection.Input),
                                    new OracleParameter(":GroutingDateSame",OracleDbType.Date,
                                        dailyDetail.GroutingDate,ParameterDirection.Input),
                                    new OracleParameter(":CreateTime",OracleDbType.Date,
                                        dailyDetail.CreateTime,ParameterDirection.Input)
                                    };
                                    // Adds the number of later records corrected; the commit
                                    // decision below does not look at this total.
                                    iGMouldHistory += oracleTrConn.ExecuteNonQuery(strSql.ToString(), parmLater);
                                }
                            }
                            else if (dailyDetail.GroutingFlag == 0)
                            {
                                //新的状态标记为非该次注浆
                                int iType = 0;

                                // Only new flags 1 and 0 are handled; any other value still
                                // updates the detail row but moves no counter and no later record.
                                strSql.Clear();
                                strSql.Append(" update TP_PC_GroutingLineDetail");
                                // Mirror of the +1 branch: a row switched from cast to not cast
                                // takes 1 off the mould counter and off every later record of the
                                // same mould. Nothing here stops the count going below zero.
                                strSql.Append(" set GroutingCount=GroutingCount - 1 ");
                                strSql.Append(" where GroutingLineDetailID = :GroutingLineDetailID");
                                strSql.Append(" and MouldCode = :MouldCode");

                                OracleParameter[] parmLine = new OracleParameter[]
                                {
                                new OracleParameter(":GroutingLineDetailID",OracleDbType.Int32,
                                    dailyDetail.GroutingLineDetailID,ParameterDirection.Input),
                                new OracleParameter(":MouldCode",OracleDbType.Varchar2,
                                    dailyDetail.MouldCode,ParameterDirection.Input)
                                };
                                // The fallback order matches the +1 branch: line detail first,
                                // then TP_PC_GMouldHistory only if the first update found no row.
                                iType = oracleTrConn.ExecuteNonQuery(strSql.ToString(), parmLine);
                                if (iType == 0)
                                {
                                    #region
                                    strSql.Clear();
                                    strSql.Append(" update TP_PC_GMouldHistory");
                                    strSql.Append(" set GroutingCount=GroutingCount -1");
                                    strSql.Append(" where GroutingLineDetailID = :GroutingLineDetailID");
                                    strSql.Append(" and MouldCode = :MouldCode");

                                    OracleParameter[] parmHistory = new OracleParameter[]
                                    {
                                    new OracleParameter(":GroutingLineDetailID",OracleDbType.Int32,
                                        dailyDetail.GroutingLineDetailID,ParameterDirection.Input),
                                    new OracleParameter(":MouldCode",OracleDbType.Varchar2,
                                        dailyDetail.MouldCode,ParameterDirection.Input)
                                    };
                                    iType = oracleTrConn.ExecuteNonQuery(strSql.ToString(), parmHistory);
                                    #endregion
                                }

                                // As in the +1 branch, later records drop only when a mould
                                // counter actually dropped.
                                if (iType > 0)
                                {
                                    //更新 比当前录入日期大的数据  的注浆次数 
                                    strSql.Clear();
                                    strSql.Append(" update TP_PM_GroutingDailyDetail");
                                    strSql.Append(" set GroutingCount=GroutingCount-1");
                                    strSql.Append(" where MouldCode= :MouldCode");
                                    strSql.Append(" and (GroutingDate > :GroutingDateAfter");
                                    strSql.Append(" or (GroutingDate = :GroutingDateSame ");
                                    strSql.Append(" and CreateTime > :CreateTime))");

                                    OracleParameter[] parmLater = new OracleParameter[]
                                    {
                                    new OracleParameter(":MouldCode",OracleDbType.Varchar2,
                                        dailyDetail.MouldCode,ParameterDirection.Input),
                                    new OracleParameter(":GroutingDateAfter",OracleDbType.Date,
                                        dailyDetail.GroutingDate,ParameterDirection.Input),
                                    new OracleParameter(":GroutingDateSame",OracleDbType.Date,
                                        dailyDetail.GroutingDate,ParameterDirection.Input),
                                    new OracleParameter(":CreateTime",OracleDbType.Date,
                                        dailyDetail.CreateTime,ParameterDirection.Input)
                                    };
                                    iGMouldHistory += oracleTrConn.ExecuteNonQuery(strSql.ToString(), parmLater);

                                }
                            }
                        }

                        #endregion

                    }

                }
                // Only the detail updates decide the outcome; if none matched, everything is
                // rolled back, including any count changes. iGMouldHistory does not take part in
                // this choice.
                if (iDaily == 0)
                {
                    // No return follows, so execution falls through to the final return, which
                    // yields the 0 held in iDaily.
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                }
                else
                {
                    // The commit keeps every matched row even when others in the list missed their
                    // OPTimeStamp; such misses show only as a smaller returned count.
                    oracleTrConn.Commit();
                    oracleTrConn.Disconnect();
                }
                
            }
            catch (Exception e)
            {
                if (oracleTrConn.ConnState == ConnectionState.Open)
                {
                    // The rollback covers every row of the list, including those updated before
                    // the one that failed.
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                }
                // Rethrowing after rollback lets the caller see the failure; the finally block
                // only disconnects if the connection is still open.
                throw e;
            }
            finally
            {
                if (oracleTrConn.ConnState == ConnectionState.Open)
                    oracleTrConn.Disconnect();
            }
            // Returns the number of detail rows updated, 0 when all were rolled back.
            return iDaily;
        }
    }
}
