/*
 * Static methods of the partial class PMModuleLogic that look up production records and check
 * scanned barcodes against an Oracle database. Every method except GetConvertBarCode creates its
 * own connection through ClsDbFactory, opens it, runs a stored procedure or parameterized SQL, and
 * closes it in finally if it is still open. GetConvertBarCode instead works on a connection the
 * caller has already opened, and the caller must close it. CheckBarcode is the main path: it may
 * hand off to kiln-entry checking, normalizes the barcode through GetConvertBarCode, calls
 * PRO_PM_CheckBarcode, and builds a one-row result table from that call's output parameters and a
 * follow-up query. Most lookups return null when no table comes back, so callers must handle both
 * null and empty results.
 */
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using System;
using System.Linq;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Oracle.DataAccess.Client;
using System.Data;
using Brisalin.LANLEVO.PRD.Basics.Library;
using System.Data.Common;
using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using System.Drawing.Imaging;
using Brisalin.LANLEVO.PRD.Service.DataModels;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogic
    {
        #region 综合查询
        /// <summary>
        /// 综合查询
        /// </summary>
        /// <param name="searchEntity"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static DataTable GetProductionData(SearchProductionDataEntity searchEntity, SUserInfo user)
        {
            // The connection is only created here and opened later, after the parameters are
            // built; the finally block closes it only if it reached the Open state, so a failure
            // before Open leaves nothing to close.
            IDBConnection oracleTrConn = ClsDbFactory.CreateDBConnection
                (DataBaseType.OracleDataBase, DataManager.ConnectionString);
            string strProName = "PRO_PM_GetProductionData";

            try
            {
                // in_userID and in_currentUserID both receive user.UserID. out_result is the only
                // output, a ref cursor whose rows become the first table of the returned DataSet.
                IDataParameter[] oracleParms = new OracleParameter[]{
                new OracleParameter("in_procedureID", OracleDbType.Int32,searchEntity.ProcedureID, ParameterDirection.Input),
                new OracleParameter("in_barCode", OracleDbType.Varchar2,searchEntity.BarCode, ParameterDirection.Input),
                new OracleParameter("in_goodsCode", OracleDbType.Varchar2,searchEntity.GoodsCode, ParameterDirection.Input),
                new OracleParameter("in_goodsName", OracleDbType.Varchar2,searchEntity.GoodsName, ParameterDirection.Input), 
                new OracleParameter("in_userCode", OracleDbType.Varchar2,searchEntity.UserCode, ParameterDirection.Input),
                new OracleParameter("in_organizationID", OracleDbType.Int32,searchEntity.OrganizationID, ParameterDirection.Input),
                new OracleParameter("in_remarks", OracleDbType.Varchar2,searchEntity.Remarks, ParameterDirection.Input),
                new OracleParameter("in_isReworked", OracleDbType.Varchar2,searchEntity.IsRework, ParameterDirection.Input),
                new OracleParameter("in_begindate", OracleDbType.Date,searchEntity.BeginDate, ParameterDirection.Input), 
                new OracleParameter("in_enddate", OracleDbType.Date,searchEntity.EndDate, ParameterDirection.Input),
                new OracleParameter("in_accountID", OracleDbType.Int32,user.AccountID, ParameterDirection.Input),
                new OracleParameter("in_userID", OracleDbType.Int32,user.UserID, ParameterDirection.Input),
                new OracleParameter("in_kilnCode", OracleDbType.Varchar2,searchEntity.KilnCode, ParameterDirection.Input), 
                new OracleParameter("in_kilnCarCode", OracleDbType.Varchar2,searchEntity.KilnCarCode, ParameterDirection.Input), 
                new OracleParameter("in_kilnCarPosition", OracleDbType.Int32,searchEntity.KilnCarPosition, ParameterDirection.Input), 
                new OracleParameter("in_currentUserID", OracleDbType.Int32,user.UserID, ParameterDirection.Input), 
                new OracleParameter("out_result",OracleDbType.RefCursor,ParameterDirection.Output),
                new OracleParameter("in_goodsTypeCode", OracleDbType.Varchar2,searchEntity.GoodsTypeCode, ParameterDirection.Input) 
            };
                oracleTrConn.Open();
                DataSet dsBase = oracleTrConn.ExecStoredProcedure(strProName, oracleParms);

                // Returns the cursor's rows as the first table; null means the call produced no
                // table at all, which differs from an empty result.
                if (dsBase != null && dsBase.Tables.Count > 0)
                    return dsBase.Tables[0];
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //关闭数据库
                if (oracleTrConn.ConnState == ConnectionState.Open)
                    oracleTrConn.Close();

            }
        }
        #endregion

        #region pda综合查询
        /// <summary>
        /// pda综合查询
        /// </summary>
        /// <param name="searchEntity"></param>
        /// <param name="user"></param>
        /// <returns></returns>        
        public static DataTable GetProductionDataPDA(SearchProductionDataEntity searchEntity, SUserInfo user)
        {
            IDBConnection oracleTrConn = ClsDbFactory.CreateDBConnection
                (DataBaseType.OracleDataBase, DataManager.ConnectionString);
            // The SQL is built by concatenation onto an empty string, but only the single fixed
            // block below is added, so the text never varies.
            string strSql = "";

            #region sql1
            // Lists the ProductionDataID of every valid (valueflag=1) row for this procedure and
            // barcode, newest first, so row 0 is the latest record; "1=1" has no effect on the
            // filter.
            strSql += @"SELECT TP_PM_ProductionDataIn.ProductionDataID  FROM TP_PM_ProductionDataIn
                            where valueflag=1 and 1=1 
                            and ProcedureID=:procedureID and barcode=:barcode 
                        order by TP_PM_ProductionDataIn.ProductionDataid desc";
            #endregion

            try
            {
                // The parameters are bound by their colon names, so the barcode value is never
                // spliced into the SQL text.
                OracleParameter[] oracleParms = new OracleParameter[]
                {
                    new OracleParameter(":procedureID", searchEntity.ProcedureID),
                    new OracleParameter(":barcode", searchEntity.BarCode)
                };
                oracleTrConn.Open();
                DataSet dsBase = oracleTrConn.GetSqlResultToDs(strSql, oracleParms);
                if (dsBase != null && dsBase.Tables.Count > 0)
                    return dsBase.Tables[0];
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //关闭数据库
                if (oracleTrConn.ConnState == ConnectionState.Open)
                    oracleTrConn.Close();
            }
        }
        #endregion

        #region 废品信息
        /// <summary>
        /// 废品信息
        /// </summary>
        /// <param name="barcode"></param>
        /// <returns></returns>
        public static DataSet GetSubstandardInfo(string barcode)
        {
            IDBConnection oracleTrConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                // Any returned row means the barcode is recorded in TP_PM_InProductionTrash; an
                // empty table means it is not.
                string sql = "Select barcode from TP_PM_InProductionTrash where barcode=:barcode";
                OracleParameter[] oracleParms = new OracleParameter[]
                { new OracleParameter(":barcode", barcode) };
                oracleTrConn.Open();
                DataSet ds = oracleTrConn.GetSqlResultToDs(sql, oracleParms);
                // The connection is closed as soon as the data is read; the later checks in catch
                // and finally test ConnState first, so the connection is never closed twice.
                oracleTrConn.Close();
                return ds;
            }
            catch (Exception ex)
            {
                if (oracleTrConn.ConnState == ConnectionState.Open)
                    oracleTrConn.Close();
                throw ex;
            }
            finally
            {
                //关闭数据库
                if (oracleTrConn.ConnState == ConnectionState.Open)
                    oracleTrConn.Close();
            }
        }
        #endregion

        #region 工序实体
        /// <summary>
        /// 工序实体
        /// </summary>
        /// <param name="procedureID"></param>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        public static Brisalin.LANLEVO.PRD.WCF.DataModels.ProcedureEntity GetProcedureDataEntityByID(int procedureID, SUserInfo userInfo)
        {
            // This instance is replaced when a row is found, and null is returned otherwise, so
            // the empty object created here never reaches the caller.
            Brisalin.LANLEVO.PRD.WCF.DataModels.ProcedureEntity procedure = new Brisalin.LANLEVO.PRD.WCF.DataModels.ProcedureEntity();
            IDBConnection oracleTrConn = ClsDbFactory.CreateDBConnection
                (DataBaseType.OracleDataBase, DataManager.ConnectionString);
            string strProName = "pro_pm_searchProcedurbyID";

            try
            {
                IDataParameter[] oracleParms = new OracleParameter[]{
                new OracleParameter("in_procedureID", OracleDbType.Int32,procedureID, ParameterDirection.Input),
                new OracleParameter("out_result",OracleDbType.RefCursor,ParameterDirection.Output)
                };
                oracleTrConn.Open();
                DataSet dsBase = oracleTrConn.ExecStoredProcedure(strProName, oracleParms);

                // Only the first row of the cursor is used; DataConvert.DataRowConvertToObject
                // maps its columns onto a ProcedureEntity.
                if (dsBase != null && dsBase.Tables.Count > 0 && dsBase.Tables[0].Rows.Count > 0)
                {
                    DataRow dr = dsBase.Tables[0].Rows[0];
                    procedure = DataConvert.DataRowConvertToObject<Brisalin.LANLEVO.PRD.WCF.DataModels.ProcedureEntity>(dr);
                    return procedure;
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //关闭数据库
                if (oracleTrConn.ConnState == ConnectionState.Open)
                    oracleTrConn.Close();

            }
        }
        #endregion

        #region 验证用户在工序中是否存在
        /// <summary>
        /// 验证用户在工序中是否存在
        /// </summary>
        /// <param name="procedureID"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static DataSet DecideUserInProcedure(int procedureID, int userID)
        {
            IDBConnection oracleTrConn = ClsDbFactory.CreateDBConnection
                (DataBaseType.OracleDataBase, DataManager.ConnectionString);
            string sql = "pro_pm_DecideUserInProcedure";
            try
            {
                // The raw cursor result is returned as is; deciding membership from its rows is
                // left to the caller.
                IDataParameter[] parms =
              {
                    new OracleParameter("in_procedureID",OracleDbType.Int32,procedureID, ParameterDirection.Input),
                    new OracleParameter("in_userID",OracleDbType.Int32,userID, ParameterDirection.Input),
                    new OracleParameter("out_result",OracleDbType.RefCursor,ParameterDirection.Output)
                };

                oracleTrConn.Open();
                DataSet ds = oracleTrConn.ExecStoredProcedure(sql, parms);

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //关闭数据库
                if (oracleTrConn.ConnState == ConnectionState.Open)
                    oracleTrConn.Close();
            }
        }
        #endregion

        /// <summary>
        /// Checks one barcode for a procedure and returns a DataSet holding one row in the
        /// CreateBarCodeResultTable layout. Passing isInn as true skips the kiln-entry redirect
        /// below.
        /// </summary>
        public static DataSet CheckBarcode(int procedureID, string barcode, SUserInfo sUserInfo, bool isInn=false)
        {
            IDBConnection oracleTrConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString); 
            try
            {
                // The connection is opened before the redirect check because the NodeType query
                // and IsNodeBegin both run on it.
                oracleTrConn.Open();
                #region 是进窑工序，并且已经完成过进窑操作，转调用进窑校验
                if (!isInn)
                {
                    string sql = "select NodeType from tp_pc_procedure where procedureid=:procedureid";
                    // Appending "" turns a null query result into an empty string, so a missing
                    // procedure simply fails the "1" test instead of throwing.
                    string nodeType = oracleTrConn.GetSqlResultToObj(sql, new OracleParameter[] { new OracleParameter(":procedureid", procedureID) }) + "";
                    if (nodeType == "1")
                    {
                        // When NodeType is "1" and IsNodeBegin returns 1 for this barcode, the
                        // whole check is delegated to CheckBarcodeDeliverMud with true as its last
                        // argument, and none of the steps below run.
                        int r=Brisalin.LANLEVO.PRD.Service.PMModuleLogic.PMModuleLogicDAL.IsNodeBegin<IDBConnection>(oracleTrConn, barcode);
                        if (r == 1)
                        {
                            // 调用进窑校验
                            return CheckBarcodeDeliverMud(procedureID, barcode, sUserInfo, true);
                        }
                    }
                }
                #endregion

                // A single row, dr, is filled step by step and added to the table only at the end
                // or on the invalid-barcode exit.
                DataTable result = CreateBarCodeResultTable();
                DataSet dsResult = new DataSet();
                DataRow dr = result.NewRow();

                string strSqlGooodsAll = string.Empty;
                DataSet dsGoodsAll = null;

                string convertedBarcode = GetConvertBarCode(oracleTrConn, barcode, procedureID, sUserInfo);
                // An empty converted barcode means the barcode is invalid: the row carries the
                // message 无效条码 with errorFlag 0, and PRO_PM_CheckBarcode is not called.
                if (convertedBarcode == string.Empty)
                {
                    dr[Constant.BarCodeResultTableColumns.errorInfo.ToString()] = "无效条码";
                    dr[Constant.BarCodeResultTableColumns.errorFlag.ToString()] = 0;
                    result.Rows.Add(dr);
                    dsResult.Tables.Add(result);
                    return dsResult;
                }

                dr[Constant.BarCodeResultTableColumns.convertedBarcode.ToString()] = convertedBarcode;
                // From here on, the converted barcode replaces the scanned one, both for the
                // procedure call and for the follow-up query.
                barcode = convertedBarcode;

                // The output parameters are read back by array position: 2 is the error message, 3
                // to 6 are the goods ID, goods code, goods name and grouting user code, and 7 is
                // the status. Reordering this array would break every later read.
                OracleParameter[] oracleParms = new OracleParameter[]{
                 new OracleParameter("in_procedureid", OracleDbType.Int32, procedureID, ParameterDirection.Input),
                 new OracleParameter("in_barcode", OracleDbType.NVarchar2, barcode, ParameterDirection.Input),
                 new OracleParameter("out_errMsg", OracleDbType.NVarchar2,2000, null, ParameterDirection.Output),
                 new OracleParameter("out_goodsID", OracleDbType.Int32, ParameterDirection.Output),
                 new OracleParameter("out_goodsCode", OracleDbType.NVarchar2,50, null, ParameterDirection.Output),
                 new OracleParameter("out_goodsName", OracleDbType.NVarchar2, 50, null, ParameterDirection.Output),
                 new OracleParameter("out_groutingUserCode", OracleDbType.NVarchar2,50, null, ParameterDirection.Output),
                 new OracleParameter("out_errMsg_Status", OracleDbType.Varchar2, 50, "", ParameterDirection.Output)
             };
                string strProName = "PRO_PM_CheckBarcode";
                oracleTrConn.ExecStoredProcedure(strProName, oracleParms);
                // A database null output reads as the text "null" and becomes an empty message.
                // Literal backslash sequences \n\r sent by the procedure are turned into real line
                // breaks.
                dr[Constant.BarCodeResultTableColumns.errorInfo.ToString()] = oracleParms[2].Value.ToString() == "null" ? "" : oracleParms[2].Value.ToString().Replace(@"\n\r", "\n\r"); 

                int isMissingRetValue = 0;
                // A status of "1" makes AddBarCodeMissing run on the same connection, and its
                // return value becomes errorFlag. For any other status, errorFlag stays 0.
                if (oracleParms[7].Value != null && oracleParms[7].Value.ToString() == "1")
                {
                    isMissingRetValue = AddBarCodeMissing(oracleTrConn, barcode, procedureID, sUserInfo);
                }

                // Null outputs fall back to 0 for goodsID and groutingUserCode, and to "" for
                // goodsCode and goodsName.
                dr[Constant.BarCodeResultTableColumns.goodsID.ToString()] = oracleParms[3].Value.ToString() == "null" ? 0 : oracleParms[3].Value;
                dr[Constant.BarCodeResultTableColumns.goodsCode.ToString()] = oracleParms[4].Value.ToString() == "null" ? "" : oracleParms[4].Value;
                dr[Constant.BarCodeResultTableColumns.goodsName.ToString()] = oracleParms[5].Value.ToString() == "null" ? "" : oracleParms[5].Value; ;
                dr[Constant.BarCodeResultTableColumns.groutingUserCode.ToString()] = oracleParms[6].Value.ToString() == "null" ? 0 : oracleParms[6].Value;
                dr[Constant.BarCodeResultTableColumns.errorFlag.ToString()] = isMissingRetValue;

                // The detailed product lookup runs only when the procedure returned no status. It
                // then overwrites the goods values taken from the output parameters.
                if (oracleParms[7].Value.ToString() == "null")
                {
                    // GOODSMODELforCheck uses the grouting-detail material code, then the goods
                    // material code, then the goods code, joined to GOODS_LINE_TYPE with '#'; for
                    // example material code M100 with line type 2 gives "M100#2". The inner join
                    // on tp_mst_user returns no row when the detail or its user is missing.
                    strSqlGooodsAll = @"select 
                          tp_pm_inproduction.GoodsName,
                          tp_pm_inproduction.GroutingUserID,
                          tp_pm_inproduction.GroutingUserCode,
                          tp_pm_inproduction.GroutingNum,
                          tp_pm_inproduction.GroutingMouldCode as MouldCode,
                          tp_pm_inproduction.ispublicbody,
                          tp_pm_inproduction.Groutingdate,
                          tp_pm_inproduction.SpecialRepairFlag,
                          tp_pm_inproduction.logoid, g.goodsid,g.goodscode,g.PlateLimitNum,g.DeliverLimitCycle,
                          --nvl(g.MaterialCode,g.GoodsCode) as GOODSMODELforCheck, -- 用物料编码验证产品型号是否一致
                          nvl(gdd.MaterialCode, nvl(g.MaterialCode,g.GoodsCode)) ||'#'|| to_char(g.GOODS_LINE_TYPE) as GOODSMODELforCheck, -- 用物料编码验证产品型号是否一致
                          --gt.gt.goodstypecode,gt.goodstypename,a.workcode,
                          tp_mst_logo.logocode,
                          u.username as GroutingUserName,
                          tp_mst_logo.logoname
                          from tp_pm_inproduction
                          left join TP_PM_GroutingDailyDetail gdd on gdd.GroutingDailyDetailID = tp_pm_inproduction.GroutingDailyDetailID
                          left join tp_mst_logo
                          on tp_pm_inproduction.logoid=tp_mst_logo.logoid
                          inner join tp_mst_user u on u.userid = gdd.userid
                          LEFT JOIN TP_MST_GOODS G ON G.GoodsID = tp_pm_inproduction.goodsid
                          --left join tp_mst_goodstype gt on gt.goodstypeid = g.goodstypeid
                          --left join tp_mst_account a on a.accountid = gdd.accountid
                          where tp_pm_inproduction.BarCode=:barcode";
                    OracleParameter[] oracleParmsGoodsAll = new OracleParameter[]{
                    new OracleParameter(":barcode", barcode)
                        
                };
                    dsGoodsAll = oracleTrConn.GetSqlResultToDs(strSqlGooodsAll, oracleParmsGoodsAll);

                    // Only the first matching row is used. When there is no row, the values
                    // already taken from the output parameters stay in place.
                    if (dsGoodsAll != null && dsGoodsAll.Tables[0].Rows.Count > 0)
                    {
                        dr["GOODSMODELforCheck"] = dsGoodsAll.Tables[0].Rows[0]["GOODSMODELforCheck"].ToString();
                        dr[Constant.BarCodeResultTableColumns.goodsID.ToString()] = dsGoodsAll.Tables[0].Rows[0]["GoodsID"].ToString();
                        dr[Constant.BarCodeResultTableColumns.goodsCode.ToString()] = dsGoodsAll.Tables[0].Rows[0]["GoodsCode"].ToString();
                        dr[Constant.BarCodeResultTableColumns.goodsName.ToString()] = dsGoodsAll.Tables[0].Rows[0]["GoodsName"].ToString();
                        // A found product record resets errorFlag to 0.
                        dr[Constant.BarCodeResultTableColumns.errorFlag.ToString()] = 0;
                        dr[Constant.BarCodeResultTableColumns.groutingUserName.ToString()] = dsGoodsAll.Tables[0].Rows[0]["GroutingUserName"].ToString();
                        dr[Constant.BarCodeResultTableColumns.groutingUserCode.ToString()] = dsGoodsAll.Tables[0].Rows[0]["GroutingUserCode"].ToString();
                        dr[Constant.BarCodeResultTableColumns.groutingUserID.ToString()] = dsGoodsAll.Tables[0].Rows[0]["GroutingUserID"].ToString();
                        dr[Constant.BarCodeResultTableColumns.groutingNum.ToString()] = dsGoodsAll.Tables[0].Rows[0]["GroutingNum"].ToString();
                        dr[Constant.BarCodeResultTableColumns.mouldCode.ToString()] = dsGoodsAll.Tables[0].Rows[0]["MouldCode"].ToString();
                        dr[Constant.BarCodeResultTableColumns.isPublicModel.ToString()] = dsGoodsAll.Tables[0].Rows[0]["ispublicbody"].ToString();
                        // plateLimitNum and complatedInProduction are always set to "0" here, even
                        // though PlateLimitNum is selected by the query.
                        dr[Constant.BarCodeResultTableColumns.plateLimitNum.ToString()] = "0";
                        dr[Constant.BarCodeResultTableColumns.groutingDate.ToString()] = dsGoodsAll.Tables[0].Rows[0]["Groutingdate"].ToString();
                        dr[Constant.BarCodeResultTableColumns.specialrepairflag.ToString()] = dsGoodsAll.Tables[0].Rows[0]["SpecialRepairFlag"].ToString();
                        dr[Constant.BarCodeResultTableColumns.complatedInProduction.ToString()] = "0";
                        dr[Constant.BarCodeResultTableColumns.logoid.ToString()] = dsGoodsAll.Tables[0].Rows[0]["logoid"].ToString();
                        dr[Constant.BarCodeResultTableColumns.logocode.ToString()] = dsGoodsAll.Tables[0].Rows[0]["logocode"].ToString();
                        dr[Constant.BarCodeResultTableColumns.logoname.ToString()] = dsGoodsAll.Tables[0].Rows[0]["logoname"].ToString();
                        dr[Constant.BarCodeResultTableColumns.deliverlimitdays.ToString()] = dsGoodsAll.Tables[0].Rows[0]["DeliverLimitCycle"].ToString();
                    }
                }
             
                // On this path the row is added exactly once, so the caller always gets one table
                // holding one row.
                result.Rows.Add(dr);
                dsResult.Tables.Add(result);
                return dsResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //关闭数据库
                if (oracleTrConn.ConnState == ConnectionState.Open)
                    oracleTrConn.Close();
            }
        }

        #region 获取转换后的条码
        /// <summary>
        /// 获取转换后的条码
        /// </summary>
        /// <param name="oracleTrConn">数据库连接</param>
        /// <param name="barcode">条码</param>
        /// <param name="produceid">工序ID</param>
        /// <param name="sUserInfo">用户信息</param>
        /// <returns>转换后的条码，无效时为空字符串</returns>
        public static string GetConvertBarCode(IDBConnection oracleTrConn, 
            string barcode, int produceid, SUserInfo sUserInfo)
        {           
            // Reads BarCodeFlag for the procedure. A flag above 0 returns
            // FUN_CMN_GetBarCode(barcode, null, accountID); a flag of 0 or less returns the
            // barcode unchanged; an unknown procedure returns "", which CheckBarcode treats as
            // invalid.
            try
            {
                string sql = "select BarCodeFlag from TP_PC_Procedure where ProcedureID=:ProcedureID";
             
                OracleParameter[] oracleParms = new OracleParameter[]
                        { 
                          new OracleParameter(":ProcedureID", produceid)                         
                             };
                DataSet ds =oracleTrConn.GetSqlResultToDs(sql, oracleParms);
                int num = 0;
                string strBarcode = string.Empty;
                 if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        // Convert.ToInt32 throws on a database null, so a procedure row with no
                        // BarCodeFlag surfaces as an exception rather than as an invalid barcode.
                        num = Convert.ToInt32(ds.Tables[0].Rows[0]["BarCodeFlag"]);
                        if (num >0)
                        {
                            // The function is evaluated through DUAL with the caller's account ID.
                            // Its second argument is always null here.
                            sql = "select FUN_CMN_GetBarCode(:barcode,null,:accountid) From DUAL";

                            oracleParms = new OracleParameter[]
                        { 
                          new OracleParameter(":barcode", OracleDbType.Varchar2,barcode,ParameterDirection.Input), 
                          new OracleParameter(":accountid", OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input)                        
                             };
                            ds = oracleTrConn.GetSqlResultToDs(sql, oracleParms);
                            if (ds != null && ds.Tables[0].Rows.Count > 0)
                            {
                                // A database null from the function reads as "" through ToString,
                                // so a barcode the function cannot resolve comes back empty and is
                                // treated as invalid.
                                strBarcode = ds.Tables[0].Rows[0][0].ToString();  
                            }
                            // Returns at once, so the function's result, even when empty, is never
                            // replaced by the original barcode.
                            return strBarcode;
                        }
                        else
                        {
                            strBarcode = barcode;
                        }
                    }               
                   
                return strBarcode;
            }
            catch (Exception ex)
            {
                // There is no finally block, because this method neither opens nor closes the
                // connection; that stays with the caller, as in CheckBarcode.
                throw ex;
            }
         
        }
        #endregion 
    }
}
