/*
 * Reads and writes production barcode records in an Oracle database through static helpers, each
 * of which opens its own connection or transaction from DataManager.ConnectionString. Barcode
 * uniqueness rests on the TP_PM_UsedBarCode table: BarCodesIsRepeat queries it, AddBarCodeRepeat
 * inserts into it inside the caller's transaction, and UpdateBarCode checks it before calling a
 * stored procedure. AddBarCode can first re-mark scrap flags, then writes TP_PM_GroutingProduct
 * rows and their used-barcode rows in one transaction. The other methods look up a mould's highest
 * grouting count and the mould code in use on a line at a given time, and save one production-data
 * row.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using Brisalin.LANLEVO.PRD.Service.DataModels;

using System.Data;
using Oracle.DataAccess.Client;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogicDAL
    {
        /// <summary>
        /// Returns -1 when the new code is already in TP_PM_UsedBarCode, 1 when the procedure's
        /// out_isRepeat is positive, and otherwise the out value itself as an int. Example: an out
        /// value of 3 gives 1, and an out value of 0 gives 0.
        /// </summary>
        public static int UpdateBarCode(string barCode, string barCodeUpdate, SUserInfo user)
        {
            // BarCodesIsRepeat splits its input on commas, so the update goes ahead only if none
            // of the comma-separated pieces of barCodeUpdate is already used. Any hit returns -1
            // before the update connection is created.
            if (BarCodesIsRepeat(barCodeUpdate.ToString()) != "")
            {
                return -1;
            }
            // The check above runs on its own connection, and this second connection is used only
            // for the stored procedure.
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            StringBuilder stbSql = new StringBuilder();

            try
            {
                conn.Open();

                // The output parameter is read back by index 4 below, so adding or reordering
                // entries in this array would shift that index.
                OracleParameter[] param = {
                                              new OracleParameter("in_barCode", OracleDbType.NVarchar2, barCode, ParameterDirection.Input),
                                              new OracleParameter("in_barCodeUpdate", OracleDbType.NVarchar2, barCodeUpdate, ParameterDirection.Input),
                                              new OracleParameter("in_AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input),
                                              new OracleParameter("in_CreateUserID", OracleDbType.Int32, user.UserID, ParameterDirection.Input),
                                              new OracleParameter("out_isRepeat",OracleDbType.Int32,ParameterDirection.Output)
                                          };
                

                conn.ExecStoredProcedure("PRO_PM_UpdateBarCode", param);

                // The connection is closed before the output is read, because the value comes from
                // the parameter array and not from the connection.
                conn.Close();

                // The value is converted through its string form. Any positive out_isRepeat
                // collapses to 1, while zero or a negative value passes through unchanged.
                if (Convert.ToInt32(param[4].Value.ToString()) > 0)
                {
                    return 1;
                }
                else
                {
                    return Convert.ToInt32(param[4].Value.ToString());
                }
            }
            catch (Exception ex)
            {
                // On failure the connection is closed before rethrowing. The finally block checks
                // the state again, so closing here first does no harm.
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
                throw ex;
            }
            finally
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }

        }

        /// <summary>
        /// 根据条码查询该条码是否重复
        /// 调用存储过程
        /// </summary>
        /// <param name="BarCode"></param>
        /// <returns></returns>
        public static int BarCodeIsRepeat(string BarCode)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            StringBuilder stbSql = new StringBuilder();

            try
            {
                conn.Open();

                OracleParameter[] param = {
                                              new OracleParameter("in_barCode", OracleDbType.NVarchar2, BarCode, ParameterDirection.Input),
                                              new OracleParameter("out_isRepeat",OracleDbType.Int32,ParameterDirection.Output)
                                          };
                // PRO_PM_BarCodeIsRepeat fills out_isRepeat at index 1, which is read after the
                // call.
                conn.ExecStoredProcedure("PRO_PM_BarCodeIsRepeat", param);

                conn.Close();
                // Only the exact text "0" maps to 0; any other text in the output value, whatever
                // the number, maps to 1.
                if (param[1].Value.ToString() == "0")
                {
                    return 0;
                }
                else
                {
                    return 1;
                }

            }
            catch (Exception ex)
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
                throw ex;
            }
            finally
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// 插入条码
        /// </summary>
        /// <param name="dailyDetailList"></param>
        /// <param name="ScrapIds"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static int AddBarCode(List<GroutingDailyDetailEntity> dailyDetailList, string ScrapIds, SUserInfo user)
        {
            // result counts product rows inserted and is the return value. flag counts
            // TP_PM_UsedBarCode rows inserted, and the two together decide between commit and
            // rollback.
            int result = 0;
            int flag = 0;
            // One transaction covers the scrap flag updates, every product insert and every
            // used-barcode insert, so they commit or roll back together.
            IDBTransaction conn = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);

            try
            {
                conn.Connect();
                StringBuilder stbSql = new StringBuilder();

                // iCnt makes the scrap-flag block run at most once, on the first element of the
                // list.
                int iCnt = 0;

                foreach (var daily in dailyDetailList)
                {
                    // The scrap update uses only the first element's GroutingDailyID, so the list
                    // is expected to belong to one daily record. It runs before the empty-barcode
                    // check, so it happens even when that first element has no barcode.
                    if (iCnt == 0 && ScrapIds != null && ScrapIds != string.Empty)
                    {
                        stbSql.Clear();
                        // All detail rows of the daily are reset to ScrapFlag 0 first, so after
                        // the next statement the flags follow the ScrapIds list rather than any
                        // earlier marking.
                        stbSql.Append("Update TP_PM_GroutingDailyDetail set ScrapFlag = 0 Where GroutingDailyID=" + daily.GroutingDailyID);

                        conn.ExecuteNonQuery(stbSql.ToString(), null);

                        // Each comma-separated id gets its own bind variable. Example: ScrapIds
                        // "'12', '15'" gives :ScrapID0 = "12" and :ScrapID1 = "15" after spaces
                        // and single quotes are trimmed, and the IN list becomes
                        // (:ScrapID0,:ScrapID1).
                        string[] scrapIdList = ScrapIds.Split(',');
                        string[] scrapNames = new string[scrapIdList.Length];
                        OracleParameter[] scrapParam = new OracleParameter[scrapIdList.Length];
                        for (int idx = 0; idx < scrapIdList.Length; idx++)
                        {
                            scrapNames[idx] = ":ScrapID" + idx;
                            scrapParam[idx] = new OracleParameter(scrapNames[idx], OracleDbType.NVarchar2, scrapIdList[idx].Trim().Trim('\''), ParameterDirection.Input);
                        }

                        stbSql.Clear();
                        stbSql.Append("Update TP_PM_GroutingDailyDetail set ScrapFlag = 1 Where GroutingDailyDetailID in(" + string.Join(",", scrapNames) + ")");
                        conn.ExecuteNonQuery(stbSql.ToString(), scrapParam);

                        iCnt++;
                    }

                    // A detail without a barcode adds no product row and no used-barcode row, so
                    // it adds nothing to result or flag.
                    if (daily.BarCodeStrList == null || daily.BarCodeStrList == String.Empty)
                    {
                        continue; //条码为空不予生成产品
                    }

                    stbSql.Clear();

                    stbSql.Append("Insert into TP_PM_GroutingProduct");
                    stbSql.Append(" (Barcode,GroutingDailyID,GroutingDailyDetailID,GroutingLineID,GroutingLineCode,GroutingLineName,");
                    stbSql.Append(" GroutingLineDetailID,GroutingDate,GroutingMouldCode,MouldCode,GroutingUserID,GroutingUserCode,GroutingNum,GoodsID,GoodsCode,GoodsName,");
                    stbSql.Append(" Remarks,AccountID,CreateTime,CreateUserID,UpdateTime,UpdateUserID,OPTimeStamp)");
                    stbSql.Append(" values(:Barcode,:GroutingDailyID,:GroutingDailyDetailID,:GroutingLineID,:GroutingLineCode,:GroutingLineName,");
                    stbSql.Append(" :GroutingLineDetailID,:GroutingDate,:GroutingMouldCode,:MouldCode,:GroutingUserID,:GroutingUserCode,:GroutingNum,:GoodsID,:GoodsCode,:GoodsName,");
                    // sysdate fills CreateTime, UpdateTime and OPTimeStamp on the database side,
                    // so those three columns have no bind parameters.
                    stbSql.Append(" :Remarks,:AccountID,sysdate,:CreateUserID,sysdate,:UpdateUserID,sysdate)");

                    // The whole BarCodeStrList string is stored as one Barcode value. Unlike
                    // BarCodesIsRepeat, this method does not split it on commas.
                    OracleParameter[] param = {
                                              new OracleParameter(":Barcode",OracleDbType.NVarchar2,daily.BarCodeStrList,ParameterDirection.Input),
                                              new OracleParameter(":GroutingDailyID",OracleDbType.Int32,daily.GroutingDailyID,ParameterDirection.Input),
                                              new OracleParameter(":GroutingDailyDetailID",OracleDbType.Int32,daily.GroutingDailyDetailID,ParameterDirection.Input),
                                              new OracleParameter(":GroutingLineID",OracleDbType.Int32,daily.GroutingLineID,ParameterDirection.Input),
                                              new OracleParameter(":GroutingLineCode",OracleDbType.NVarchar2,daily.GroutingLineCode,ParameterDirection.Input),
                                              new OracleParameter(":GroutingLineName",OracleDbType.NVarchar2,daily.GroutingLineName,ParameterDirection.Input),
                                              new OracleParameter(":GroutingLineDetailID",OracleDbType.Int32,daily.GroutingLineDetailID,ParameterDirection.Input),
                                              new OracleParameter(":GroutingDate",OracleDbType.Date,daily.GroutingDate,ParameterDirection.Input),
                                              new OracleParameter(":GroutingMouldCode",OracleDbType.NVarchar2,daily.GroutingMouldCode,ParameterDirection.Input),
                                              new OracleParameter(":MouldCode",OracleDbType.NVarchar2,daily.MouldCode,ParameterDirection.Input),
                                              new OracleParameter(":GroutingUserID",OracleDbType.Int32,daily.UserID,ParameterDirection.Input),
                                              new OracleParameter(":GroutingUserCode",OracleDbType.NVarchar2,daily.UserCode,ParameterDirection.Input),
                                              new OracleParameter(":GroutingNum",OracleDbType.Decimal,daily.GroutingCount,ParameterDirection.Input),
                                              new OracleParameter(":GoodsID",OracleDbType.Int32,daily.GoodsID,ParameterDirection.Input),
                                              new OracleParameter(":GoodsCode",OracleDbType.NVarchar2,daily.GoodsCode,ParameterDirection.Input),
                                              new OracleParameter(":GoodsName",OracleDbType.NVarchar2,daily.GoodsName,ParameterDirection.Input),
                                              new OracleParameter(":Remarks",OracleDbType.NVarchar2,daily.Remarks,ParameterDirection.Input),
                                              new OracleParameter(":AccountID",OracleDbType.Int32,user.AccountID,ParameterDirection.Input),
                                              new OracleParameter(":CreateUserID",OracleDbType.Int32,user.UserID,ParameterDirection.Input),
                                              new OracleParameter(":UpdateUserID",OracleDbType.Int32,user.UserID,ParameterDirection.Input)
                                                              
                                          };

                    result += conn.ExecuteNonQuery(stbSql.ToString(), param);
                    // Passing conn keeps the used-barcode insert inside this transaction, so a
                    // rollback removes it along with the product row.
                    flag += AddBarCodeRepeat(daily.BarCodeStrList, user, conn);
                }
                
                // If no product row or no used-barcode row was written, everything is undone,
                // including the scrap flag updates. Example: when every BarCodeStrList in the list
                // is empty, result stays 0, the scrap changes roll back and 0 is returned.
                if (result == 0 || flag == 0)
                {    
                    conn.Rollback();
                    conn.Disconnect();
                }
                else
                {
                    conn.Commit();
                    conn.Disconnect();
                }
                
            }
            catch (Exception ex)
            {
                // Any failure rolls back the whole transaction if it is still open, including a
                // failure rethrown from AddBarCodeRepeat.
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Rollback();
                    conn.Disconnect();
                }
                throw ex;
            }
            finally
            {
                if (conn.ConnState == ConnectionState.Open)
                    conn.Disconnect();
            }

            // result is returned whether the transaction committed or rolled back.
            return result;
        }

        /// <summary>
        /// 验证条码是否存在，返回已存在的条码（以逗号分隔）
        /// </summary>
        /// <param name="BarCodes"></param>
        /// <returns></returns>
        public static string BarCodesIsRepeat(string BarCodes)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                conn.Open();
                StringBuilder stbSql = new StringBuilder();

                // Each code gets its own bind variable. Example: "A1, 'B2'" becomes :Barcode0 =
                // "A1" and :Barcode1 = "B2", giving the clause in (:Barcode0,:Barcode1).
                string[] barCodeList = BarCodes.Split(',');
                string[] paramNames = new string[barCodeList.Length];
                OracleParameter[] param = new OracleParameter[barCodeList.Length];
                for (int idx = 0; idx < barCodeList.Length; idx++)
                {
                    paramNames[idx] = ":Barcode" + idx;
                    param[idx] = new OracleParameter(paramNames[idx], OracleDbType.NVarchar2, barCodeList[idx].Trim().Trim('\''), ParameterDirection.Input);
                }

                stbSql.Append("select Barcode from TP_PM_UsedBarCode");
                stbSql.Append(" where Barcode in (" + string.Join(",", paramNames) + ")");

                // A null table and a table with no rows both lead to the empty string, which
                // UpdateBarCode reads as no repeat.
                DataTable RepeatDt = conn.GetSqlResultToDt(stbSql.ToString(), param);

                if (RepeatDt != null)
                {
                    StringBuilder stbBarCode = new StringBuilder();

                    foreach (DataRow Repeatdr in RepeatDt.Rows)
                    {
                        // Each found code is followed by a comma, and the trailing comma is cut
                        // below. Example: rows A1 and B2 build "A1,B2," and the method returns
                        // "A1,B2". The order follows the rows as returned, since the query has no
                        // ORDER BY.
                        stbBarCode.Append(Repeatdr["Barcode"] + ",");
                    }
                    
                    if (stbBarCode.Length != 0)
                    {
                        return stbBarCode.ToString().Substring(0, stbBarCode.Length - 1);
                    }
                    else
                    {
                        return "";
                    }
                   
                }
                else
                {
                    return "";
                }


            }
            catch (Exception ex)
            {
                // This method only reads, so there is nothing to roll back; the finally block
                // closes the connection.
                throw ex;
            }
            finally
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Inserts one TP_PM_UsedBarCode row on the caller's transaction and returns the affected
        /// row count, which AddBarCode adds to flag. On success it neither commits nor disconnects;
        /// that stays with the caller.
        /// </summary>
        public static int AddBarCodeRepeat(string BarCodes, SUserInfo user,IDBTransaction oracleTrConn)
        {
            int result = 0;
            try
            {
                StringBuilder stbSql = new StringBuilder();

                stbSql.Append("Insert into TP_PM_UsedBarCode");
                stbSql.Append(" (Barcode,AccountID,CreateUserID)");
                stbSql.Append(" Values(:Barcode,:AccountID,:CreateUserID)");

                OracleParameter[] param = {
                                              new OracleParameter(":Barcode",OracleDbType.NVarchar2,BarCodes,ParameterDirection.Input),
                                              new OracleParameter(":AccountID",OracleDbType.Int32,user.AccountID,ParameterDirection.Input),
                                              new OracleParameter(":CreateUserID",OracleDbType.Int32,user.UserID,ParameterDirection.Input)
                                                              
                                          };

                result = oracleTrConn.ExecuteNonQuery(stbSql.ToString(), param);

            }
            catch (Exception ex)
            {
                // On error this method rolls back and disconnects the shared transaction itself
                // before rethrowing, so the caller's transaction is already ended when the
                // exception reaches it.
                if (oracleTrConn.ConnState == ConnectionState.Open)
                {
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                }
                throw ex;
            }

            return result;
        }



        /// <summary>
        /// Returns the largest GroutingCount recorded for the mould up to and including inTime, or
        /// 0 when no such row exists.
        /// </summary>
        public static int GetMaxGroutingCountByMouldCode(string MouldCode, DateTime inTime)
        {
            int iMaxCount = 0;
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);

            try
            {
                conn.Open();

                StringBuilder stbSql = new StringBuilder();

                stbSql.Append("select Max(GroutingCount) from TP_PM_GroutingDailyDetail");
                stbSql.Append(" where MouldCode = :MouldCode");
                // The date is sent as text from inTime.ToString() and parsed by to_date with the
                // mask yyyy-MM-dd hh24:mi:ss, so that text has to fit the mask.
                stbSql.Append(" and GroutingDate <= to_date(:GroutingDate,'yyyy-MM-dd hh24:mi:ss')");

                OracleParameter[] param = {
				                            new OracleParameter(":MouldCode",OracleDbType.NVarchar2,MouldCode,ParameterDirection.Input),
                                            new OracleParameter(":GroutingDate",OracleDbType.NVarchar2,inTime.ToString(),ParameterDirection.Input)
                };

                DataTable dt = conn.GetSqlResultToDt(stbSql.ToString(), param);

                if (dt != null)
                {
                    if (dt.Rows.Count != 0)
                    {
                        // An aggregate Max always returns one row, and its value is NULL when no
                        // detail rows match; in that case iMaxCount stays 0.
                        if (dt.Rows[0][0] != DBNull.Value)
                        {
                            iMaxCount = Convert.ToInt32(dt.Rows[0][0]);
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            { 
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }

            return iMaxCount;
        }

        /// <summary>
        /// 根据时间从历史记录获得模具编码
        /// </summary>
        /// <param name="GroutingLineDetailID">料浆线ID</param>
        /// <param name="inTime">单据提交时间</param>
        /// <returns>模具编码</returns>
        public static string GetMouldCodeFromHistoryByTime(int GroutingLineDetailID, DateTime inTime)
        {
            // Stays null when no history interval covers inTime.
            string sMouldCode = null;

            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);

            try
            {
                conn.Open();

                StringBuilder stbSql = new StringBuilder();

                stbSql.Append("select MouldCode from TP_PC_GMouldHistory");
                stbSql.Append(" where GroutingLineDetailID = :GroutingLineDetailID");
                stbSql.Append(" and BeginUsedDate <= to_date(:GroutingDate,'yyyy-MM-dd hh24:mi:ss')");
                // Both bounds are inclusive, so a time equal to BeginUsedDate or EndUsedDate
                // counts as a match. The date text follows the same to_date mask as in
                // GetMaxGroutingCountByMouldCode.
                stbSql.Append(" and EndUsedDate >= to_date(:GroutingDate,'yyyy-MM-dd hh24:mi:ss')");

                OracleParameter[] param = {
				                            new OracleParameter(":GroutingLineDetailID",OracleDbType.NVarchar2,GroutingLineDetailID,ParameterDirection.Input),
                                            new OracleParameter(":GroutingDate",OracleDbType.NVarchar2,inTime.ToString(),ParameterDirection.Input)
                };

                DataTable dt = conn.GetSqlResultToDt(stbSql.ToString(), param);

                if (dt != null)
                {
                    if (dt.Rows.Count != 0)
                    {
                        // If several history intervals cover the time, the first row the query
                        // returns is used. The query has no ORDER BY, so which row comes first is
                        // not fixed.
                        if (dt.Rows[0][0] != DBNull.Value)
                        {
                            sMouldCode = dt.Rows[0][0].ToString();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }

            return sMouldCode;
        }

        
        /// <summary>
        /// 保存产品信息和生产数据
        /// </summary>
        /// <param name="productionData"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static string SaveProductionData(ProductionDataEntity productionData, Service.DataModels.SUserInfo sUserInfo)
        {
            // null means success; otherwise this holds the warning built from
            // Messages.MSG_CMN_W001.
            string result = null;
            // A transaction is used for this single insert so that a failure can be rolled back in
            // the catch block.
            IDBTransaction conn = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);

            try
            {
                conn.Connect();
                //添加产品信息
                string addSql = "insert into tp_pm_productiondata ("
                      + " barcode, centralizedbatchno, productionlineid, productionlinecode, "
                      + " productionlinename, procedureid, procedurecode, procedurename, "
                      + " proceduremodel, modeltype, piecetype, isreworked, nodetype, "
                      + " ispublicbody, isrefire, goodsgrade, organizationid, goodsid, "
                      + " goodscode, goodsname, userid, usercode, username, "
                      + " kilnid, kilncode, kilnname, kilncarid, kilncarcode, "
                      + " kilncarname, kilncarbatchno, kilncarposition, defectflag, "
                      + " isscrap, reworkprocedureid, reworkprocedurecode, "
                      + " reworkprocedurename, remarks, accountdate, accountid, "
                      + " createuserid, updateuserid) values ("
                      + " :barcode, :centralizedbatchno, :productionlineid, :productionlinecode, "
                      + " :productionlinename, :procedureid, :procedurecode, :procedurename, "
                      + " :proceduremodel, :modeltype, :piecetype, :isreworked, :nodetype, "
                      + " :ispublicbody, :isrefire, :goodsgrade, :organizationid, :goodsid, "
                      + " :goodscode, :goodsname, :userid, :usercode, :username, "
                      + " :kilnid, :kilncode, :kilnname, :kilncarid, :kilncarcode, "
                      + " :kilncarname, :kilncarbatchno, :kilncarposition, :defectflag, "
                      + " :isscrap, :reworkprocedureid, :reworkprocedurecode, "
                      + " :reworkprocedurename, :remarks, "
                      + "fun_cmn_getaccountdate(:dataaccountid),"
                      + " :accountid, :createuserid, :updateuserid)";

                // Each parameter is built from a name and a value only, so the provider infers its
                // type from the value. :dataaccountid and :accountid carry the same AccountID
                // under separate names. The first feeds fun_cmn_getaccountdate, which computes
                // accountdate in the database, and the second is stored in accountid.
                OracleParameter[] param ={
                                             new OracleParameter(":barcode",productionData.Barcode),
                                             new OracleParameter(":centralizedbatchno",productionData.CentralizedBatchNo),
                                             new OracleParameter(":productionlineid",productionData.ProductionLineID),
                                             new OracleParameter(":productionlinecode",productionData.ProductionLineCode),
                                             new OracleParameter(":productionlinename",productionData.ProductionLineName),
                                             new OracleParameter(":procedureid",productionData.CompleteProcedureID),
                                             new OracleParameter(":procedurecode",productionData.ProcedureCode),
                                             new OracleParameter(":procedurename",productionData.ProcedureName),
                                             new OracleParameter(":proceduremodel",productionData.ProcedureModel),
                                             new OracleParameter(":modeltype",productionData.ModelType),
                                             new OracleParameter(":piecetype",productionData.PieceType),
                                             new OracleParameter(":isreworked",productionData.IsReworked),
                                             new OracleParameter(":nodetype",productionData.NodeType),
                                             new OracleParameter(":ispublicbody",productionData.IsPublicBody),
                                             new OracleParameter(":isrefire",productionData.IsReFire),
                                             new OracleParameter(":goodsgrade",productionData.GoodsGrade),
                                             new OracleParameter(":organizationid",productionData.OrganizationID),
                                             new OracleParameter(":goodsid",productionData.GoodsID),
                                             new OracleParameter(":goodscode",productionData.GoodsCode),
                                             new OracleParameter(":goodsname",productionData.GoodsName),
                                             new OracleParameter(":userid",productionData.UserID),
                                             new OracleParameter(":usercode",productionData.UserCode),
                                             new OracleParameter(":username",productionData.UserName),
                                             new OracleParameter(":kilnid",productionData.KilnID),
                                             new OracleParameter(":kilncode",productionData.KilnCode),
                                             new OracleParameter(":kilnname",productionData.KilnName),
                                             new OracleParameter(":kilncarid",productionData.KilnCarID),
                                             new OracleParameter(":kilncarcode",productionData.KilnCarCode),
                                             new OracleParameter(":kilncarname",productionData.KilnCarName),
                                             new OracleParameter(":kilncarbatchno",productionData.KilnCarBatchNo),
                                             new OracleParameter(":kilncarposition",productionData.KilnCarPosition),
                                             new OracleParameter(":defectflag",productionData.DefectFlag),
                                             new OracleParameter(":isscrap",productionData.IsScrap),
                                             new OracleParameter(":reworkprocedureid",productionData.ReworkProcedureID),
                                             new OracleParameter(":reworkprocedurecode",productionData.ReworkProcedureCode),
                                             new OracleParameter(":reworkprocedurename",productionData.ReworkProcedureName),
                                             new OracleParameter(":remarks",productionData.Remarks),
                                             new OracleParameter(":dataaccountid", sUserInfo.AccountID),
                                             new OracleParameter(":accountid",sUserInfo.AccountID),
                                             new OracleParameter(":createuserid",sUserInfo.UserID),
                                             new OracleParameter(":updateuserid",sUserInfo.UserID)
                                         };
                // Null and empty values both become DBNull, because op.Value + "" gives "" for
                // either. Example: an empty Remarks is stored as NULL, while a numeric 0 becomes
                // "0" and is kept.
                foreach (OracleParameter op in param)
                {
                    if (op.Value + "" == "")
                    {
                        op.Value = DBNull.Value;
                    }
                }
                int addresult = conn.ExecuteNonQuery(addSql, param);
                // The commit comes before the row count is checked, so a count other than 1 does
                // not undo the insert; it only makes the method return the warning text.
                conn.Commit();
                conn.Disconnect();
                if (1 != addresult)
                {
                    result = string.Format(Messages.MSG_CMN_W001, "条码", "保存");
                }
            }
            catch (Exception ex)
            {
                // Rollback and disconnect happen only while the transaction is still open, and the
                // finally block repeats that open check before disconnecting.
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Rollback();
                    conn.Disconnect();
                }
                throw ex;
            }
            finally
            {
                if (conn.ConnState == ConnectionState.Open)
                    conn.Disconnect();
            }

            return result;
        }
    }
}
