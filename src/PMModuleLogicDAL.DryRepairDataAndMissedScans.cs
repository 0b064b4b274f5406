/*
 * Records a dry-repair production scan for a barcode, and separately rewrites the worker codes
 * stored on a missed-scan record. AddDryRepairProductionData runs inside the caller's transaction.
 * It reads grouting data for the barcode, first from the in-production and trash tables and then
 * from the grouting daily tables. For model types other than 1 to 4 it fills kiln car fields
 * through GetDryRepairKilnCarInfo, then inserts one row into tp_pm_productiondataIn. It never
 * commits; the caller owns commit and rollback. UpdateGroutingUserCodeByMissingID opens and closes
 * its own transaction, checks each comma-separated worker code, and then updates
 * TP_PM_BarCodeMissing.
 */
using System;
using System.Linq;
using Oracle.DataAccess.Client;
using System.Data;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using WcfDataEntity = Brisalin.LANLEVO.PRD.WCF.DataModels;
using ServiceDataEntity = Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.Service.CommonModuleLogic;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    /// <summary>
    /// 生产管理模块数据访问逻辑类
    /// </summary>
    public partial class PMModuleLogicDAL
    {
        #region 干修生产打卡
        /// <summary>
        /// 干修生产打卡
        /// </summary>
        /// <param name="oracleTrConn">数据库连接事件</param>
        /// <param name="accountDate">系统操作日期</param>
        /// <param name="productionData">打卡实体类</param>
        /// <param name="sUserInfo">用户信息</param>
        /// <param name="OutSpecialRepairflag">输出特修标志</param>
        /// <returns>返回非null则错误信息，否则成功</returns>
        static string AddDryRepairProductionData(IDBTransaction oracleTrConn, DateTime accountDate, WcfDataEntity.ProductionDataEntity productionData, ServiceDataEntity.SUserInfo sUserInfo,out string OutSpecialRepairflag)
        {
          
            // The one sql variable holds the first lookup, then the fallback lookup, and finally
            // the insert statement.
            string sql = "";
            // Giving the out parameter a value here means it is assigned on every path. If neither
            // lookup finds a row it stays an empty string, so callers can tell "no grouting data"
            // apart from a real flag value.
            OutSpecialRepairflag = "";
            //根据条码查询关联的坯票关系数据
            sql = @"select 
                            GroutingDate,
                                                                   GroutingUserID,
                                                                    GroutingUserCode,
                                                                    GroutingNum,
                                                                    GroutingMouldCode,
                                                                    MouldCode,
                                                                    GroutingDailyID,
                                                                    GroutingDailyDetailID,
                                                                    GroutingLineID,
                                                                    GroutingLineCode,
                                                                    GroutingLineName,
                                                                    GMouldTypeID,
                                                                    CanManyTimes,
                                                                   GroutingLineDetailID,
                                                                    SpecialRepairflag

                             from tp_pm_inproduction where barcode=:barcode
                             union
                             select 
                            GroutingDate,
                                                                   GroutingUserID,
                                                                    GroutingUserCode,
                                                                    GroutingNum,
                                                                    GroutingMouldCode,
                                                                    MouldCode,
                                                                    GroutingDailyID,
                                                                    GroutingDailyDetailID,
                                                                    GroutingLineID,
                                                                    GroutingLineCode,
                                                                    GroutingLineName,
                                                                    GMouldTypeID,
                                                                    CanManyTimes,
                                                                   GroutingLineDetailID,
                                                                    SpecialRepairflag
                             from TP_PM_InProductionTrash where barcode=:barcode
                            ";
            // The same parameter array is passed again to the fallback query below. That works
            // because both statements use the same :barcode placeholder.
            OracleParameter[] oosql = new OracleParameter[]{            
                new OracleParameter(":barcode",productionData.Barcode)
               
            };
            // UNION drops identical rows. A barcode found in both tables can still give two
            // different rows, and only the first row returned is read below.
            DataSet dssql = oracleTrConn.GetSqlResultToDs(sql, oosql);
            // A null DataSet or an empty first table sends the lookup to the grouting daily
            // records. The code assumes the DataSet, when not null, has at least one table.
            if (dssql == null || dssql.Tables[0].Rows.Count == 0)
            {
                // The WHERE condition on the detail barcode drops any unmatched left-join rows, so
                // only daily records that have a detail row for this barcode come back. The
                // aliases give the same column names as the first query, so one reading block
                // serves both.
                sql = @"select TP_PM_GroutingDaily.GroutingDate,
                                                    TP_PM_GroutingDailyDetail.UserID as GroutingUserID,
                                                   TP_PM_GroutingDailyDetail.UserCode as GroutingUserCode,
                                                   TP_PM_GroutingDailyDetail.GroutingCount as GroutingNum,
                                                   TP_PM_GroutingDailyDetail.GroutingMouldCode,
                                                   TP_PM_GroutingDailyDetail.MouldCode,
                                                    TP_PM_GroutingDailyDetail.GroutingDailyID,
                                                    TP_PM_GroutingDailyDetail.GroutingDailyDetailID,
                                                    TP_PM_GroutingDailyDetail.GroutingLineID,
                                                   TP_PM_GroutingDailyDetail.GroutingLineCode,
                                                   TP_PM_GroutingDailyDetail.GroutingLineName,
                                                    TP_PM_GroutingDaily.GMouldTypeID,
                                                   TP_PM_GroutingDaily.CanManyTimes,
                                                   TP_PM_GroutingDailyDetail.GroutingLineDetailID,
                                                   TP_PM_GroutingDailyDetail.SpecialRepairflag
                                            from TP_PM_GroutingDaily
                                            left join TP_PM_GroutingDailyDetail
                                            on  TP_PM_GroutingDaily.GroutingDailyID=TP_PM_GroutingDailyDetail.GroutingDailyID
                                            where TP_PM_GroutingDailyDetail.barcode=:barcode
                                            ";
                // The result here replaces dssql even when it is also empty. In that case the
                // defaults below are kept.
                dssql = oracleTrConn.GetSqlResultToDs(sql, oosql);
            }
            // These defaults are what the insert receives when no grouting row is found. The empty
            // strings become DBNull in the parameter loop. The zeros and the default DateTime are
            // not empty text, so they are written as they are.
            DateTime GroutingDate=new DateTime();
            int GroutingUserID=0;
            int GroutingNum=0;
            int GroutingDailyID=0;
            int GroutingDailyDetailID=0;
            int GroutingLineID=0;
            int GMouldTypeID=0;
            int CanManyTimes=0;
            int GroutingLineDetailID=0;
            int specialRepairflag = 0;
            string GroutingUserCode="";
            string GroutingMouldCode="";
            string MouldCode="";
            string GroutingLineCode="";
            string GroutingLineName = "";
            // Only row 0 is read, whichever of the two queries produced it.
            if (dssql != null && dssql.Tables[0].Rows.Count > 0)
            {
                // Convert.ToDateTime and Convert.ToInt32 throw on DBNull. A matched row with a
                // NULL date or number column therefore raises an exception out of this method
                // instead of falling back to a default.
                GroutingDate = Convert.ToDateTime(dssql.Tables[0].Rows[0]["GroutingDate"]);
                GroutingUserID = Convert.ToInt32(dssql.Tables[0].Rows[0]["GroutingUserID"]);
                // ToString on a DBNull gives an empty string. NULL text columns therefore end up
                // as DBNull again when the parameters are cleaned.
                GroutingUserCode = dssql.Tables[0].Rows[0]["GroutingUserCode"].ToString();    
                GroutingNum = Convert.ToInt32(dssql.Tables[0].Rows[0]["GroutingNum"]);
                GroutingMouldCode = dssql.Tables[0].Rows[0]["GroutingMouldCode"].ToString();    
                MouldCode = dssql.Tables[0].Rows[0]["MouldCode"].ToString();    
                GroutingDailyID = Convert.ToInt32(dssql.Tables[0].Rows[0]["GroutingDailyID"]);
                GroutingDailyDetailID = Convert.ToInt32(dssql.Tables[0].Rows[0]["GroutingDailyDetailID"]);
                GroutingLineID = Convert.ToInt32(dssql.Tables[0].Rows[0]["GroutingLineID"]);
                GroutingLineCode = dssql.Tables[0].Rows[0]["GroutingLineCode"].ToString();    
                GroutingLineName = dssql.Tables[0].Rows[0]["GroutingLineName"].ToString();    
                GMouldTypeID = Convert.ToInt32(dssql.Tables[0].Rows[0]["GMouldTypeID"]);
                CanManyTimes = Convert.ToInt32(dssql.Tables[0].Rows[0]["CanManyTimes"]);
                GroutingLineDetailID = Convert.ToInt32(dssql.Tables[0].Rows[0]["GroutingLineDetailID"]);
                specialRepairflag = Convert.ToInt32(dssql.Tables[0].Rows[0]["SpecialRepairflag"]);
                // Only the caller sees this looked-up flag, for example 1 becomes "1". The insert
                // below writes productionData.SpecialRepairflag instead, so the two can differ.
                OutSpecialRepairflag = specialRepairflag.ToString();
            }
            //如果不是坯体、泥质和部位件，则获取关联的窑车信息
            if (productionData.ModelType != 1 && productionData.ModelType != 2 && productionData.ModelType != 3 && productionData.ModelType != 4)
            {
                // Runs only for model types outside 1 to 4. For example ModelType 5 triggers the
                // lookup, while ModelType 2 keeps whatever kiln values productionData already
                // holds.
                DataSet dsKilnCar = GetDryRepairKilnCarInfo(oracleTrConn, productionData.Barcode, sUserInfo);
                // Null means no table had the barcode, and the entity's kiln fields are left as
                // they are.
                if (dsKilnCar != null)
                {
                    // A NULL KilnID reads as an empty string, so a row without a kiln also leaves
                    // the entity unchanged. Only the first returned row is used.
                    if (dsKilnCar.Tables[0].Rows[0]["KilnID"].ToString() != "")
                    {
                        // These assignments overwrite the entity's kiln fields, which the insert
                        // then reads.
                        productionData.KilnID = Convert.ToInt32(dsKilnCar.Tables[0].Rows[0]["KilnID"]);
                        productionData.KilnCode = dsKilnCar.Tables[0].Rows[0]["KilnCode"].ToString();
                        productionData.KilnName = dsKilnCar.Tables[0].Rows[0]["KilnName"].ToString();
                        productionData.KilnCarID = Convert.ToInt32(dsKilnCar.Tables[0].Rows[0]["KilnCarID"]);
                        productionData.KilnCarCode = dsKilnCar.Tables[0].Rows[0]["KilnCarCode"].ToString();
                        productionData.KilnCarName = dsKilnCar.Tables[0].Rows[0]["KilnCarName"].ToString();
                        // The batch number arrives as text because the query applies to_char to
                        // it.
                        productionData.KilnCarBatchNo = dsKilnCar.Tables[0].Rows[0]["KilnCarBatchNo"].ToString();
                        // If KilnID is present but KilnCarID or KilnCarPosition is NULL, the
                        // Convert.ToInt32 calls here throw.
                        productionData.KilnCarPosition = Convert.ToInt32(dsKilnCar.Tables[0].Rows[0]["KilnCarPosition"]);
                    }
                }
            }

            //插入打卡明细表
            sql = @"insert into tp_pm_productiondataIn (productiondataid, barcode, centralizedbatchno, productionlineid, productionlinecode, productionlinename, procedureid, procedurecode, procedurename, proceduremodel, modeltype, piecetype, isreworked, nodetype, ispublicbody, isrefire, organizationid, goodsid, goodscode, goodsname, userid, usercode, username, kilnid, kilncode, kilnname, kilncarid, kilncarcode, kilncarname, kilncarbatchno, kilncarposition, reworkprocedureid, reworkprocedurecode, reworkprocedurename, remarks, accountdate, accountid, GoodsLevelID, GoodsLevelTypeID, createuserid, updateuserid, GroutingDate, GroutingUserID, GroutingUserCode, GroutingNum, GroutingMouldCode, MouldCode,GroutingDailyID,GroutingDailyDetailID,GroutingLineID, GroutingLineCode,GroutingLineName,GMouldTypeID,CanManyTimes,GroutingLineDetailID,SpecialRepairflag,ClassesSettingID,LogoID) values (:productiondataid, :barcode, :centralizedbatchno, :productionlineid, :productionlinecode, :productionlinename, :procedureid, :procedurecode, :procedurename, :proceduremodel, :modeltype, :piecetype, :isreworked, :nodetype, :ispublicbody, :isrefire, :organizationid, :goodsid, :goodscode, :goodsname, :userid, :usercode, :username, :kilnid, :kilncode, :kilnname, :kilncarid, :kilncarcode, :kilncarname, :kilncarbatchno, :kilncarposition, :reworkprocedureid, :reworkprocedurecode, :reworkprocedurename, :remarks, :accountdata, :accountid, :GoodsLevelID, :GoodsLevelTypeID, :createuserid, :updateuserid, :groutingdate, :groutinguserid, :groutingusercode, :groutingnum, :groutingmouldcode, :mouldcode,:groutingdailyid,:groutingdailydetailid,:groutinglineid, :groutinglinecode,:groutinglinename,:gmouldtypeid,:canmanytimes,:groutinglinedetailid,:specialRepairflag,:classesSettingID,:logoID)";
            // Each parameter corresponds to one placeholder in the insert, and the order matches.
            // When adding a column, extend the column list, the values list and this array
            // together. The :accountdata placeholder fills the accountdate column.
            OracleParameter[] oo = new OracleParameter[]{     
                new OracleParameter(":productiondataid",productionData.ProductionDataID),
                new OracleParameter(":barcode", productionData.Barcode),
                new OracleParameter(":centralizedbatchno", productionData.CentralizedBatchNo),
                new OracleParameter(":productionlineid", productionData.ProductionLineID),
                new OracleParameter(":productionlinecode", productionData.ProductionLineCode),
                new OracleParameter(":productionlinename", productionData.ProductionLineName),
                new OracleParameter(":procedureid", productionData.CompleteProcedureID),
                new OracleParameter(":procedurecode", productionData.ProcedureCode),
                new OracleParameter(":procedurename", productionData.ProcedureName),
                new OracleParameter(":proceduremodel", productionData.ProcedureModel),
                new OracleParameter(":modeltype", productionData.ModelType),
                new OracleParameter(":piecetype", productionData.PieceType),
                new OracleParameter(":isreworked", productionData.IsReworked),
                new OracleParameter(":nodetype", productionData.NodeType),
                new OracleParameter(":ispublicbody", productionData.IsPublicBody),
                new OracleParameter(":isrefire", productionData.IsReFire),
                new OracleParameter(":organizationid", productionData.OrganizationID),
                new OracleParameter(":goodsid", productionData.GoodsID),
                new OracleParameter(":goodscode", productionData.GoodsCode),
                new OracleParameter(":goodsname", productionData.GoodsName),
                new OracleParameter(":userid", productionData.UserID),
                new OracleParameter(":usercode", productionData.UserCode),
                new OracleParameter(":username", productionData.UserName),
                new OracleParameter(":kilnid", productionData.KilnID),
                new OracleParameter(":kilncode", productionData.KilnCode),
                new OracleParameter(":kilnname", productionData.KilnName),
                new OracleParameter(":kilncarid", productionData.KilnCarID),
                new OracleParameter(":kilncarcode", productionData.KilnCarCode),
                new OracleParameter(":kilncarname", productionData.KilnCarName),
                new OracleParameter(":kilncarbatchno", productionData.KilnCarBatchNo),
                new OracleParameter(":kilncarposition", productionData.KilnCarPosition),
                new OracleParameter(":reworkprocedureid", productionData.ReworkProcedureID),
                new OracleParameter(":reworkprocedurecode", productionData.ReworkProcedureCode),
                new OracleParameter(":reworkprocedurename", productionData.ReworkProcedureName),
                new OracleParameter(":remarks", productionData.Remarks),
                new OracleParameter(":accountdata", accountDate),
                new OracleParameter(":accountid", sUserInfo.AccountID),
                new OracleParameter(":GoodsLevelID", productionData.GoodsLevelID),
                new OracleParameter(":GoodsLevelTypeID", productionData.GoodsLevelTypeID),
                new OracleParameter(":createuserid", sUserInfo.UserID),
                new OracleParameter(":updateuserid", sUserInfo.UserID),
                 new OracleParameter(":groutingdate", GroutingDate),
                new OracleParameter(":groutinguserid", GroutingUserID),
                new OracleParameter(":groutingusercode", GroutingUserCode),
                new OracleParameter(":groutingnum", GroutingNum),
                new OracleParameter(":groutingmouldcode", GroutingMouldCode),
                new OracleParameter(":mouldcode", MouldCode),
                new OracleParameter(":groutingdailyid", GroutingDailyID),
                new OracleParameter(":groutingdailydetailid", GroutingDailyDetailID),
                new OracleParameter(":groutinglineid", GroutingLineID),
                new OracleParameter(":groutinglinecode", GroutingLineCode),
                new OracleParameter(":groutinglinename", GroutingLineName),
                new OracleParameter(":gmouldtypeid", GMouldTypeID),
                new OracleParameter(":canmanytimes", CanManyTimes),
                new OracleParameter(":groutinglinedetailid", GroutingLineDetailID),
                new OracleParameter(":specialRepairflag", productionData.SpecialRepairflag),
                new OracleParameter(":classesSettingID", productionData.ClassesSettingID),//班次主键
                new OracleParameter(":logoID", productionData.LogoID) //核破标记主键
            };

            // Any parameter whose value is null, or whose text form is empty, is set to DBNull so
            // the column gets NULL. For example, Remarks "" becomes NULL, while KilnID 0 gives "0"
            // and is inserted as 0. string.Concat on a null value returns an empty string, so the
            // check itself never throws.
            foreach (OracleParameter param in oo)
            {
                if (string.IsNullOrEmpty(string.Concat(param.Value)))
                {
                    param.Value = DBNull.Value;
                }
            }

            // ExecuteNonQuery returns the number of affected rows. A single-row insert should
            // report exactly 1.
            int result = oracleTrConn.ExecuteNonQuery(sql, oo);
            // Any count other than 1 is reported to the caller as a save warning for the barcode.
            // No rollback happens here, so the caller must check the returned string and roll back
            // its own transaction.
            if (result != 1)
            {
                return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
            }

          

            // A null return means success. The row is not yet committed until the caller commits.
            return null;
        }

        //查询干修关联窑车信息
        private static DataSet GetDryRepairKilnCarInfo(IDBTransaction oracleTrConn, string barcode, ServiceDataEntity.SUserInfo sUserInfo)
        {
            // Looks in the in-production and trash tables first. UNION collapses identical rows,
            // and the caller reads only row 0.
            string sql = @"select 
                                                                    KilnID,
                                                                   KilnCode,
                                                                    KilnName,
                                                                    KilnCarID,
                                                                    KilnCarCode,
                                                                    KilnCarName,
                                                                    to_char(KilnCarBatchNo) as KilnCarBatchNo,
                                                                    KilnCarPosition
                             from tp_pm_inproduction where barcode=:barcode
                             union
                             select 
                                                                    KilnID,
                                                                   KilnCode,
                                                                    KilnName,
                                                                    KilnCarID,
                                                                    KilnCarCode,
                                                                    KilnCarName,
                                                                     to_char(KilnCarBatchNo) as KilnCarBatchNo,
                                                                    KilnCarPosition
                             from TP_PM_InProductionTrash where barcode=:barcode
";

            try
            {
                // This input parameter is reused by the finished-product query, which has the same
                // placeholder.
                IDataParameter[] paraIn ={
                                new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input)
                                         };

                DataSet dsResult = oracleTrConn.GetSqlResultToDs(sql, paraIn);
                //返回非空
                if (dsResult != null && dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
                {
                    // Returns the whole DataSet. The caller reads only the first row and only when
                    // its KilnID is not empty.
                    return dsResult;
                }
                else
                {  //从库房完成数据表中获取
                    // The finished-product table is checked only when neither earlier table
                    // returned a row. A barcode present both here and in production therefore
                    // takes its kiln data from production.
                    sql = @"select 
                                                                    KilnID,
                                                                   KilnCode,
                                                                    KilnName,
                                                                    KilnCarID,
                                                                    KilnCarCode,
                                                                    KilnCarName,
                                                                    to_char(KilnCarBatchNo) as KilnCarBatchNo,
                                                                    KilnCarPosition
                             from TP_PM_FINISHEDPRODUCT where barcode=:barcode";
                    // Same check as above: a non-null result with a table and at least one row is
                    // returned.
                    dsResult = oracleTrConn.GetSqlResultToDs(sql, paraIn);
                    //返回非空
                    if (dsResult != null && dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
                    {
                        return dsResult;
                    }
                    else
                    {
                        // Null tells AddDryRepairProductionData to keep the kiln values already on
                        // the entity.
                        return null;
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        #endregion


        /// <summary>
        /// 将打卡缺失记录中的成型打卡人编号更新为生产制单的打卡人
        /// </summary>
        /// <param name="groutingUserCode">打卡人编号</param>
        /// <param name="missingID">打卡缺失记录编号</param>
        /// <param name="sUserInfo">用户信息</param>
        /// <returns>小于0为打卡人编号不正确</returns>
        public static int UpdateGroutingUserCodeByMissingID(string groutingUserCode, int missingID, ServiceDataEntity.SUserInfo sUserInfo)
        {
            // Ends as -1 when a worker code fails the check. Otherwise it holds the update's
            // affected row count, which is 0 when no record has the given missid.
            int result = 0;

            // This method creates its own transaction from the configured connection string rather
            // than joining a caller's. All its work is committed or rolled back here.
            IDBTransaction oracleTransaction = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                oracleTransaction.Connect();

                // Outer commas are trimmed before splitting. For example ",A01,B02," gives
                // ["A01","B02"]. A null groutingUserCode throws here, inside the try, so the catch
                // rolls back and rethrows.
                string[] userCodes = groutingUserCode.Trim(',').Split(',');

                bool errorUserCode = false;
                int firstUserId = 0;
                //校验打卡人
                string sql = "";
                OracleParameter[] oosql = null;
                DataSet dssql = null;
                // Each code must belong to a user with valueflag 1 and isworker 1 in the caller's
                // account. The loop stops at the first code that matches no user.
                for (int i = 0; i < userCodes.Length; i++)
                {
                    // The statement text is rebuilt on each pass, but only the parameters change
                    // between codes.
                    sql = @"select userid from tp_mst_user where usercode=:usercode and valueflag=1 and isworker=1 and accountid=:accountid";
                    oosql = new OracleParameter[]{            
                new OracleParameter(":usercode",OracleDbType.Varchar2,userCodes[i],ParameterDirection.Input),
                new OracleParameter(":accountid",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input),
             
            };
                    dssql = oracleTransaction.GetSqlResultToDs(sql, oosql);
                    //如果没有对应工号
                    if (dssql != null && dssql.Tables[0].Rows.Count == 0)
                    {
                        errorUserCode = true;
                        break;
                    }
                    else
                    {
                        //首个打卡人
                        if (i == 0)
                        {
                            // Only the first code's user id is kept; the later codes are checked
                            // but their ids are not stored. For "A01,B02", Missuserid gets the id
                            // of A01.
                            firstUserId = Convert.ToInt32(dssql.Tables[0].Rows[0]["userid"]);
                        }
                    }

                }

                //校验不通过
                if (errorUserCode)
                {
                    // Nothing has been written at this point, so the commit only ends the
                    // transaction. The finally block still disconnects after this early return.
                    oracleTransaction.Commit();
                    result = -1;
                    return result;
                }

                // Overwrites both the user id and the code text on the single record chosen by
                // missid.
                sql = "update TP_PM_BarCodeMissing set Missuserid=:Missuserid, Missusercode=:Missusercode where missid=:missid";
                oosql = new OracleParameter[]{            
                new OracleParameter(":Missuserid",OracleDbType.Int32,firstUserId,ParameterDirection.Input),
                new OracleParameter(":Missusercode",OracleDbType.Varchar2,groutingUserCode.Trim(','),ParameterDirection.Input),
                new OracleParameter(":missid",OracleDbType.Int32,missingID,ParameterDirection.Input),
             
            };

                // The returned row count becomes the method's result.
                result = oracleTransaction.ExecuteNonQuery(sql, oosql);

                // Commits only when at least one row changed. An unknown missid leads to a
                // rollback and a result of 0.
                if (result > 0)
                {
                    oracleTransaction.Commit();
                }
                else
                {
                    oracleTransaction.Rollback();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including in the check loop or the commit, is rolled back before
                // the exception goes back to the caller.
                oracleTransaction.Rollback();
                throw ex;
            }
            finally
            {
                // Disconnects only when the connection is still open. This runs on every exit
                // path, including the -1 return.
                if (oracleTransaction.ConnState == ConnectionState.Open)
                {
                    oracleTransaction.Disconnect();
                }
            }

            // A positive value means the record was updated and committed. 0 means no record
            // matched. -1 means a worker code failed the check.
            return result;
        }
        
    }
}
