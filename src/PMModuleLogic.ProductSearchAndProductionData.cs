/*
 * Looks up production records in an Oracle database and marks them deleted. The lookups cover
 * where a barcode sits on a kiln car, filtered lists of products still in production, finished
 * products and semi-test results, a check before cancelling a load-car step, a full production
 * record with its defects and images, and the current procedure of a barcode. Every method is
 * static and builds its own connection or transaction from DataManager.ConnectionString, which is
 * all these methods share, so they can be called in any order. Each runs either inline SQL with
 * bound parameters or a PRO_PM_ stored procedure and releases the connection in a finally block.
 * Exceptions are rethrown to the caller, and the delete rolls its transaction back first.
 */
using System;
using System.IO;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using System.Data;
using System.Data.Common;
using System.Drawing;
using Oracle.DataAccess.Client;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogic
    {

        #region 改色

        /// <summary>
        /// 根据条码获取窑车码
        /// </summary>
        /// <param name="barcode">条码</param>
        /// <returns>窑车、窑炉、窑车位置</returns>
        public static DataSet GetKilnCarByBarCode(string barcode)
        {
            // The connection object is created before the try, so a failure here goes straight to
            // the caller and the finally block never sees an unassigned connection; Open is inside
            // the try so a failed open still passes through the finally.
            IDBConnection dbConnection = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            // The inner join on TP_MST_DataDictionary drops any row whose KilnCarPosition is null
            // or has no dictionary entry, so such a barcode gives an empty table just like a
            // barcode that is not in TP_PM_InProduction; a found barcode gives KilnCarCode,
            // KilnCode and the position text in Dictionaryvalue.
            try
            {

                #region ExecuteDataset

                //参数
                dbConnection.Open();

                //SQL
                string strSql =
                                    @"
                                    select 
                                    TP_PM_InProduction.KilnCarCode,
                                    TP_PM_InProduction.KilnCode,
                                    TP_MST_DataDictionary.Dictionaryvalue
                                    from TP_PM_InProduction
                                    inner join TP_MST_DataDictionary
                                    on TP_PM_InProduction.KilnCarPosition=TP_MST_DataDictionary.DictionaryID
                                    where TP_PM_InProduction.Barcode=:Barcode
                                    ";

                //参数
                IDataParameter[] parameters = 
                    {
                    new OracleParameter(":Barcode",OracleDbType.Varchar2,barcode,ParameterDirection.Input)
                     };
                //返回结果集
                return dbConnection.GetSqlResultToDs(strSql, parameters);

                #endregion
            }
            catch (Exception ex)
            {
                // Rethrows whatever the open or the query raised; the finally block below runs on
                // the way out, so the connection is closed before the caller handles the
                // exception.
                throw ex;
            }
            finally
            {
                //执行成功后关闭数据库连接
                if (dbConnection.ConnState == ConnectionState.Open)
                {
                    // Checking the state first means a connection whose Open failed is not closed
                    // again; the DataSet being returned is disconnected, so closing here does not
                    // empty it.
                    dbConnection.Close();
                }
            }
        }

        #endregion

        #region 窑炉监控

        /// <summary>
        /// 在线产品查询
        /// </summary>
        /// <param name="searchInProductionEntity">查询实体</param>
        /// <param name="sUserInfo">用户实体</param>
        /// <returns>在线产品查询</returns>
        public static DataSet GetInProductionData(SearchInProductionEntity searchInProductionEntity, SUserInfo sUserInfo)
        {
            // Same lifecycle as GetKilnCarByBarCode: created before the try, opened inside it,
            // closed in the finally only if still open.
            IDBConnection dbConnection = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {

                #region ExecuteDataset

                //参数
                dbConnection.Open();

                // Every filter, including the ID lists and the create-time bounds, is passed as a
                // Varchar2 string, so how lists and dates are parsed and what an empty or null
                // filter means is decided inside PRO_PM_GetInProductionData; only in_accountID is
                // an integer, taken from the caller's SUserInfo rather than from the search
                // entity.
                try
                {
                    //SQL
                    IDataParameter[] parameters =
                        {
                       new OracleParameter("in_barCode", OracleDbType.Varchar2, searchInProductionEntity.BarCode, ParameterDirection.Input),
                       new OracleParameter("in_productionLineId", OracleDbType.Varchar2, searchInProductionEntity.ProductionLineIDS, ParameterDirection.Input),
                       new OracleParameter("in_completeProcedureId", OracleDbType.Varchar2, searchInProductionEntity.ProcedureIDS, ParameterDirection.Input),
                       new OracleParameter("in_goodsId", OracleDbType.Varchar2, searchInProductionEntity.GoodsIDS, ParameterDirection.Input),
                       new OracleParameter("in_userId", OracleDbType.Varchar2, searchInProductionEntity.UserIDS, ParameterDirection.Input),
                       new OracleParameter("in_groutingLineId", OracleDbType.Varchar2, searchInProductionEntity.GroutingLineIDS, ParameterDirection.Input),
                       new OracleParameter("in_gMouldTypeId", OracleDbType.Varchar2, searchInProductionEntity.GMouldTypeIDS, ParameterDirection.Input),
                       new OracleParameter("in_accountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                       new OracleParameter("in_createTimeStart", OracleDbType.Varchar2, searchInProductionEntity.CreateTimeStart, ParameterDirection.Input),
                       new OracleParameter("in_createTimeEnd", OracleDbType.Varchar2, searchInProductionEntity.CreateTimeEnd, ParameterDirection.Input),
                       new OracleParameter("out_result", OracleDbType.RefCursor, ParameterDirection.Output)
                        };

                    // The out_result RefCursor carries the procedure's result rows, and
                    // ExecStoredProcedure hands them back as the DataSet the caller receives.
                    return dbConnection.ExecStoredProcedure("PRO_PM_GetInProductionData", parameters);
                }
                catch (Exception ex)
                {
                    // This inner catch only rethrows; the outer catch rethrows once more and the
                    // finally closes the connection, so the exception that reaches the caller is
                    // the one raised here.
                    throw ex;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Catches failures from Open as well as anything rethrown by the inner block.
                throw ex;
            }
            finally
            {
                //执行成功后关闭数据库连接
                if (dbConnection.ConnState == ConnectionState.Open)
                {
                    // Runs on success and on failure alike; the result set has already been
                    // returned into a DataSet by this point.
                    dbConnection.Close();
                }
            }
        }

        /// <summary>
        /// 成品查询
        /// </summary>
        /// <param name="searchFinishedProductionEntity">查询实体</param>
        /// <param name="sUserInfo">用户实体</param>
        /// <returns>成品查询</returns>
        public static DataSet GetFinishedProductionData(SearchFinishedProductEntity searchFinishedProductionEntity, SUserInfo sUserInfo)
        {
            // Same connection lifecycle as the other query methods in this file.
            IDBConnection dbConnection = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {

                #region ExecuteDataset

                //参数
                dbConnection.Open();

                // Besides the create-time range this search takes an accounting-date range, both
                // as Varchar2 strings; unlike the in-production search there is no procedure or
                // user filter, and in_accountID still comes from SUserInfo.
                try
                {
                    //SQL
                    IDataParameter[] parameters =
                         {
                       new OracleParameter("in_barCode", OracleDbType.Varchar2, searchFinishedProductionEntity.BarCode, ParameterDirection.Input),
                       new OracleParameter("in_productionLineId", OracleDbType.Varchar2, searchFinishedProductionEntity.ProductionLineIDS, ParameterDirection.Input),
                       new OracleParameter("in_goodsId", OracleDbType.Varchar2, searchFinishedProductionEntity.GoodsIDS, ParameterDirection.Input),
                       new OracleParameter("in_groutingLineId", OracleDbType.Varchar2,searchFinishedProductionEntity.GroutingLineIDS, ParameterDirection.Input),
                       new OracleParameter("in_gMouldTypeId", OracleDbType.Varchar2, searchFinishedProductionEntity.GMouldTypeIDS, ParameterDirection.Input),
                       new OracleParameter("in_accountDateStart", OracleDbType.Varchar2, searchFinishedProductionEntity.AccountDateStart, ParameterDirection.Input),
                       new OracleParameter("in_accountDateEnd", OracleDbType.Varchar2, searchFinishedProductionEntity.AccountDateEnd, ParameterDirection.Input),
                       new OracleParameter("in_createTimeStart", OracleDbType.Varchar2, searchFinishedProductionEntity.CreateTimeStart, ParameterDirection.Input),
                       new OracleParameter("in_createTimeEnd", OracleDbType.Varchar2, searchFinishedProductionEntity.CreateTimeEnd, ParameterDirection.Input),
                       new OracleParameter("in_accountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                       new OracleParameter("out_result", OracleDbType.RefCursor, ParameterDirection.Output)
                        };

                    // The procedure name string must match the database object exactly as written
                    // here, or the call fails at run time.
                    return dbConnection.ExecStoredProcedure("PRO_PM_GetFinishdProductData", parameters);
                }
                catch (Exception ex)
                {
                    // Rethrows to the outer catch; the connection is closed by the finally block
                    // either way.
                    throw ex;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Catches failures from Open as well as anything rethrown by the inner block.
                throw ex;
            }
            finally
            {
                //执行成功后关闭数据库连接
                if (dbConnection.ConnState == ConnectionState.Open)
                {
                    // Closes only a connection that actually opened.
                    dbConnection.Close();
                }
            }
        }

        #endregion

        #region 窑车生产

        /// <summary>
        /// 查询素烧检验列表
        /// </summary>
        /// <param name="semiTestDetailEntity">查询实体</param>
        /// <param name="sUserInfo">用户实体</param>
        /// <returns>查询结果</returns>
        public static DataSet GetSearchSemiTestListModule(SemiTestDetailEntity semiTestDetailEntity, SUserInfo sUserInfo)
        {
            // Same connection lifecycle as the other query methods in this file.
            IDBConnection dbConnection = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {

                #region ExecuteDataset

                //参数
                dbConnection.Open();

                // in_semitesttype is bound as Int32 from SemiTestType, so that value must convert
                // to an integer, while the user-ID lists, remarks and UserPurviews are passed to
                // PRO_PM_GetSemiTestList as plain text for the procedure to interpret.
                try
                {
                    //SQL
                    IDataParameter[] parameters =
                        {
                       new OracleParameter("in_goodsId", OracleDbType.Varchar2, semiTestDetailEntity.GoodsIDS, ParameterDirection.Input),
                       new OracleParameter("in_testUserID", OracleDbType.Varchar2, semiTestDetailEntity.TestUserIDS, ParameterDirection.Input),
                       new OracleParameter("in_groutingUserID", OracleDbType.Varchar2, semiTestDetailEntity.GroutingUserIDS, ParameterDirection.Input),
                       new OracleParameter("in_semitesttype", OracleDbType.Int32, semiTestDetailEntity.SemiTestType, ParameterDirection.Input),
                       new OracleParameter("in_remarks", OracleDbType.Varchar2, semiTestDetailEntity.Remarks, ParameterDirection.Input),
                       new OracleParameter("in_userPurviews", OracleDbType.Varchar2, semiTestDetailEntity.UserPurviews, ParameterDirection.Input),
                       new OracleParameter("in_semiTestDateStart", OracleDbType.Varchar2, semiTestDetailEntity.SemiTestDateStart, ParameterDirection.Input),
                       new OracleParameter("in_semiTestDateEnd", OracleDbType.Varchar2, semiTestDetailEntity.SemiTestDateEnd, ParameterDirection.Input),
                       new OracleParameter("in_accountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                       new OracleParameter("out_result", OracleDbType.RefCursor, ParameterDirection.Output)
                        };

                    // Results come back through the out_result RefCursor as a DataSet, as with the
                    // other list searches.
                    return dbConnection.ExecStoredProcedure("PRO_PM_GetSemiTestList", parameters);
                }
                catch (Exception ex)
                {
                    // Rethrows to the outer catch; the finally block still closes the connection.
                    throw ex;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Catches failures from Open as well as anything rethrown by the inner block.
                throw ex;
            }
            finally
            {
                //执行成功后关闭数据库连接
                if (dbConnection.ConnState == ConnectionState.Open)
                {
                    // Closes only a connection that actually opened.
                    dbConnection.Close();
                }
            }
        }

        /// <summary>
        /// 检验是否是有上车工序关联车间;如果存在则要检验是否已经过工序
        /// </summary>
        /// <param name="procedureID">当前工序ID</param>
        /// <param name="barcode">条码</param>
        /// <param name="sUserInfo">系统用户</param>
        /// <returns>检验结果（错误信息、产品编码、产品名称、窑车号）</returns>
        public static CheckCancelLoadCar CheckCancelLoadCar(int procedureID, string barcode, SUserInfo sUserInfo)
        {
            // Runs a procedure whose answers come back through output parameters instead of a
            // result set, then copies them into a CheckCancelLoadCar object.
            IDBConnection dbConnection = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            // The four output parameters are NVarchar2 with a reserved size: 200 characters for
            // the error message and 50 each for goods code, goods name and kiln-car code.
            try
            {
                #region ExecNoneQuery

                //参数
                dbConnection.Open();

                //SQL
                IDataParameter[] parameters =
                    {
                        new OracleParameter("in_barcode", OracleDbType.Varchar2,barcode, ParameterDirection.Input),
                        new OracleParameter("in_procedureid", OracleDbType.Int32,procedureID, ParameterDirection.Input),
                        new OracleParameter("in_accountID", OracleDbType.Int32,sUserInfo.AccountID, ParameterDirection.Input),
                        new OracleParameter("out_errMsg", OracleDbType.NVarchar2,200, null, ParameterDirection.Output),
                        new OracleParameter("out_goodscode", OracleDbType.NVarchar2,50, null, ParameterDirection.Output),
                        new OracleParameter("out_goodsname", OracleDbType.NVarchar2,50, null, ParameterDirection.Output),
                        new OracleParameter("out_kilncarcode", OracleDbType.NVarchar2,50, null, ParameterDirection.Output),
                    };

                //执行或返回
                dbConnection.ExecStoredProcedure("PRO_PM_CheckCancelLoadCar", parameters);

                // The outputs are read back by array position 3 to 6, so the parameters array
                // above must keep its order: errMsg, goodscode, goodsname, kilncarcode; inserting
                // a parameter before them would shift every read.
                CheckCancelLoadCar checkCancelLoadCar = new CheckCancelLoadCar();
                // An output whose text is "null" becomes an empty string; otherwise the literal
                // four-character sequence backslash-n-backslash-r in the message is turned into
                // real line-feed and carriage-return characters, so a returned "A\n\rB" becomes A
                // and B on separate lines.
                checkCancelLoadCar.ErrMsg = ((OracleParameter)parameters[3]).Value.ToString()=="null"?"": ((OracleParameter)parameters[3]).Value.ToString().Replace(@"\n\r", "\n\r");
                // Goods code, goods name and kiln-car code follow the same rule without the
                // line-break conversion: the text "null" becomes an empty string, any other value
                // is kept as returned.
                checkCancelLoadCar.GoodsCode = ((OracleParameter)parameters[4]).Value.ToString() == "null" ? "" : ((OracleParameter)parameters[4]).Value.ToString();
                checkCancelLoadCar.GoodsName = ((OracleParameter)parameters[5]).Value.ToString() == "null" ? "" : ((OracleParameter)parameters[5]).Value.ToString();
                checkCancelLoadCar.KilnCarCode = ((OracleParameter)parameters[6]).Value.ToString() == "null" ? "" : ((OracleParameter)parameters[6]).Value.ToString();

                // Each of the four fields holds either the procedure's output text or an empty
                // string.
                return checkCancelLoadCar;

                #endregion

            }
            catch (Exception ex)
            {
                // Rethrows after the finally block has closed the connection.
                throw ex;
            }
            finally
            {
                //执行成功后关闭数据库连接
                if (dbConnection.ConnState == ConnectionState.Open)
                {
                    // Closes only a connection that actually opened.
                    dbConnection.Close();
                }
            }
        }

        #endregion

        /// <summary>
        /// 根据生产数据编号查询该生产数据信息
        /// </summary>
        /// <param name="productionDataID">生产数据编号</param>
        /// <returns>该生产数据信息</returns>
        public static DataSet GetProductionDataByID(int productionDataID)
        {
            // Same connection lifecycle as the other query methods; the connection stays open
            // through the image loading below.
            IDBConnection dbConnection = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {

                #region ExecuteDataset

                //参数
                dbConnection.Open();

                // dsDestination collects five tables under fixed names that callers use to find
                // them: TP_PM_ProductionData, TP_PM_Defect, TP_PM_DefectResponsible,
                // TP_PM_DefectImage and TP_PM_DefectMissedResponsible.
                DataSet dsDestination = new DataSet();
                //SQL
                //生产数据
                string strSql1 =
                                    @"select 
                                    TP_PM_ProductionData.Barcode as BarCode,
                                    TP_PM_ProductionData.Goodsid as GoodsID,
                                    TP_PM_ProductionData.Goodscode as GoodsCode,
                                    TP_PM_ProductionData.Goodsname as GoodsName,
                                    TP_PM_ProductionData.GoodsLevelID as DefectFlagID,
                                    TP_PM_ProductionData.Reworkprocedureid as ReworkProcedureID,
                                    TP_PM_ProductionData.Remarks as Remarks,
                                    TP_PM_ProductionData.Userid as UserID,
                                    TP_PM_ProductionData.UserCode as UserCode,
                                    TP_PM_ProductionData.UserName as UserName,
                                    TP_PM_ProductionData.Goodsleveltypeid as GoodsLevelTypeID,
                                    TP_PM_ProductionData.SpecialRepairflag,
                                    TP_PM_ProductionData.UserCode,
                                    TP_PM_ProductionData.KilnCode,
                                    TP_PM_ProductionData.KilnCarCode,
                                    TP_PM_ProductionData.GroutingUserCode,
                                    TP_PM_ProductionData.GroutingMouldCode as MouldCode,
                                    TP_PM_ProductionData.GroutingNum,
                                    TP_PM_ProductionData.GroutingDate,
                                    TP_MST_DataDictionary.Dictionaryvalue,
                                    TP_PM_ProductionData.IsPublicBody,
                                    TP_MST_Logo.logoid,
                                    TP_MST_Logo.logocode,
                                    TP_MST_Logo.logoname,
                                    TP_PM_ProductionData.CreateTime,
                                    TP_PM_ProductionData.CheckTime
                                    from TP_PM_ProductionData
                                    left join TP_MST_DataDictionary
                                    on TP_PM_ProductionData.KilnCarPosition=TP_MST_DataDictionary.DictionaryID
                                    left join TP_MST_Logo
                                    on TP_PM_ProductionData.logoid=TP_MST_Logo.logoid
                                    where 
                                    TP_PM_ProductionData.Productiondataid=:ProductionDataID
                                    ";
                //缺陷明细
                string strSql2 = @"
                                    select 
                                    TP_PM_Defect.ProductionDefectID as ProductionDefectID,
                                    TP_PM_Defect.Barcode as BarCode,
                                    TP_PM_Defect.DefectID as DefectID,
                                    TP_PM_Defect.Defectname as DefectName,
                                    TP_PM_Defect.Defectcode as DefectCode,
                                    TP_PM_Defect.Defectpositionid as DefectPositionID,
                                    TP_PM_Defect.Defectpositionname as DefectPositionName,
                                    TP_PM_Defect.Defectpositioncode as DefectPositionCode,
                                    TP_PM_Defect.Defectprocedureid as DefectProcedureID,
                                    TP_PM_Defect.Defectprocedurename as DefectProcedureName,
                                    TP_PM_Defect.Defectprocedurecode as DefectProcedureCode,
                                    TP_PM_Defect.Defectuserid as DefectUserID,
                                    TP_PM_Defect.Defectusername as DefectUserName,
                                    TP_PM_Defect.Defectusercode as DefectUserCode,
                                    TP_PM_Defect.DefectJobs as Jobs,
                                    nvl(TP_PM_Defect.MissedUserID,-1) as MissedUserID,
                                    TP_PM_Defect.MissedUserCode,
                                    TP_PM_Defect.MissedUserName,
                                    TP_MST_Jobs.Jobsname as JobsText,
                                    TP_PM_Defect.Remarks as DefectRemarks,
                                    TP_PM_Defect.Productiondataid as ProductionDataID,
                                    nvl(TP_PM_Defect.DefectProductionDataID,0) as DefectProductionDataID,
                                    TP_PM_Defect.Defectfine as DefectFineID,
                                    TP_MST_DefectFine.DefectFineCode as DefectFineValue,
                                    TP_PM_Defect.SpecialDefect,
                                    TP_PM_Defect.DefectDeductionNum,
                                    TP_PM_Defect.CheckTime
                                    from TP_PM_Defect
                                    left join TP_MST_Jobs
                                    on TP_PM_Defect.Defectjobs=TP_MST_Jobs.JobsID
                                    left join TP_MST_DefectFine
                                    on TP_PM_Defect.Defectfine= TP_MST_DefectFine.DefectFineid
                                    where TP_PM_Defect.Productiondataid =:ProductionDataID";
                //责任人
                string strSql3 =
                               @"select 
                               TP_PM_DefectResponsible.ProductionDefectID as ProductionDefectID,
                               TP_PM_DefectResponsible.Staffid as StaffID,
                               TP_HR_Staff.Staffcode as StaffCode,
                               TP_HR_Staff.Staffname as StaffName,
                               TP_PM_DefectResponsible.Staffstatus as StaffStatus
                               from TP_PM_DefectResponsible
                               left join TP_HR_Staff
                               on TP_PM_DefectResponsible.StaffID=TP_HR_Staff.Staffid
                               where TP_PM_DefectResponsible.Productiondefectid in
                               (
                                select ProductionDefectID from TP_PM_Defect where TP_PM_Defect.Productiondataid=:ProductionDataID
                               )";

                //缺陷图片
                string strSql4 =
                                @" select
                               TP_PM_DefectImage.ProductionDefectID,
                               TP_PM_DefectImage.Thumbnailpath,
                               TP_PM_DefectImage.Imagepath
                               from TP_PM_DefectImage
                               where TP_PM_DefectImage.Productiondefectid in
                               (
                                select ProductionDefectID from TP_PM_Defect where TP_PM_Defect.Productiondataid=:ProductionDataID
                                 )";
                //修腻缺陷责任人
                string strSql5 =
                               @"select 
                               TP_PM_DefectMissedResponsible.ProductionDefectID as ProductionDefectID,
                               TP_PM_DefectMissedResponsible.Staffid as StaffID,
                               TP_HR_Staff.Staffcode as StaffCode,
                               TP_HR_Staff.Staffname as StaffName,
                               TP_PM_DefectMissedResponsible.Staffstatus as StaffStatus,
                               TP_PM_DefectMissedResponsible.UJobsID,
                               TP_PM_DefectMissedResponsible.SJobsID
                               from TP_PM_DefectMissedResponsible
                               left join TP_HR_Staff
                               on TP_PM_DefectMissedResponsible.StaffID=TP_HR_Staff.Staffid
                               where TP_PM_DefectMissedResponsible.Productiondefectid in
                               (
                                select ProductionDefectID from TP_PM_Defect where TP_PM_Defect.Productiondataid=:ProductionDataID
                               )";
                //参数
                IDataParameter[] parameters =
                     {
                    new OracleParameter(":ProductionDataID",OracleDbType.Int32 ,productionDataID,ParameterDirection.Input)
                    };
                // All five queries use the one :ProductionDataID parameter array; the
                // responsible-staff, image and missed-responsible queries reach their rows through
                // a subquery on TP_PM_Defect, so they return rows only for defects of this record.
                // None of the five queries tests ValueFlag, so rows marked by
                // DeleteProductionDataByID are still returned.
                DataSet ds1 = dbConnection.GetSqlResultToDs(strSql1, parameters);
                // Each first table is renamed before it is copied, and the copy keeps that name,
                // which is how the tables are found by name further down.
                ds1.Tables[0].TableName = "TP_PM_ProductionData";
                DataSet ds2 = dbConnection.GetSqlResultToDs(strSql2, parameters);
                ds2.Tables[0].TableName = "TP_PM_Defect";
                DataSet ds3 = dbConnection.GetSqlResultToDs(strSql3, parameters);
                ds3.Tables[0].TableName = "TP_PM_DefectResponsible";
                DataSet ds4 = dbConnection.GetSqlResultToDs(strSql4, parameters);
                ds4.Tables[0].TableName = "TP_PM_DefectImage";
                DataSet ds5 = dbConnection.GetSqlResultToDs(strSql5, parameters);
                ds5.Tables[0].TableName = "TP_PM_DefectMissedResponsible";

                // Copy is needed because a DataTable that already belongs to one DataSet cannot be
                // added to another; adding ds1.Tables[0] itself would throw.
                dsDestination.Tables.Add(ds1.Tables[0].Copy());
                dsDestination.Tables.Add(ds2.Tables[0].Copy());
                dsDestination.Tables.Add(ds3.Tables[0].Copy());
                dsDestination.Tables.Add(ds4.Tables[0].Copy());
                dsDestination.Tables.Add(ds5.Tables[0].Copy());

                //莹图byte[]
                dsDestination.Tables["TP_PM_DefectImage"].Columns.Add("SourcePathByte", typeof(byte[]));

                //加载莹图byte[]
                for (int i = 0; i < dsDestination.Tables["TP_PM_DefectImage"].Rows.Count; i++)
                {
                    // ImagePath is appended directly to the application base directory, so it must
                    // be stored as a path relative to it: a base of {base}/ and ImagePath
                    // Images/1.jpg reads {base}/Images/1.jpg. The column is selected as Imagepath;
                    // DataRow lookup by name falls back to a case-insensitive match, so this name
                    // still finds it.
                    string sourcePath = AppDomain.CurrentDomain.BaseDirectory + dsDestination.Tables["TP_PM_DefectImage"].Rows[i]["ImagePath"].ToString();
                    //如果文件存在
                    if (File.Exists(sourcePath))
                    {
                        // Rows whose file is missing are skipped and keep DBNull in
                        // SourcePathByte, so callers must check for DBNull before using the bytes.
                        FileInfo fi = new FileInfo(sourcePath);
                        byte[] bytes = null;
                        // The usings are nested so the image is disposed before the file stream,
                        // which matters because Image.FromStream needs its source stream open for
                        // as long as the image is used.
                        using (FileStream fileStream = fi.OpenRead())
                        using (Image image = Image.FromStream(fileStream))
                        using (MemoryStream stream = new MemoryStream())
                        {

                            // Saving as JPEG re-encodes whatever format is on disk, so a PNG or
                            // BMP file reaches the caller as JPEG bytes rather than as the
                            // original file content.
                            image.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                            // Save leaves the position at the end of the stream; without
                            // rewinding, Read would copy nothing and the array would stay
                            // unfilled.
                            stream.Position = 0;
                            bytes = new byte[stream.Length];
                            // A single Read fills the whole array here because a MemoryStream
                            // returns all requested bytes that remain; Convert.ToInt32 would throw
                            // OverflowException only for an image larger than Int32.MaxValue
                            // bytes.
                            stream.Read(bytes, 0, Convert.ToInt32(stream.Length));
                            stream.Flush();
                        }
                        // Bytes are stored per image row, so a defect with several images gets one
                        // JPEG array on each of its rows.
                        dsDestination.Tables["TP_PM_DefectImage"].Rows[i]["SourcePathByte"] = bytes;
                    }

                }
                // The returned DataSet holds only copies, so it stays usable after the finally
                // block closes the connection.
                return dsDestination;

                #endregion
            }
            catch (Exception ex)
            {
                // A failed query, a missing Tables[0], or an unreadable image file all end here
                // and are rethrown after the connection is closed.
                throw ex;
            }
            finally
            {
                //执行成功后关闭数据库连接
                if (dbConnection.ConnState == ConnectionState.Open)
                {
                    // Closes only a connection that actually opened.
                    dbConnection.Close();
                }
            }
        }

        /// <summary>
        /// 根据条码获取完成工序ID
        /// </summary>
        /// <param name="barcode">条码</param>
        /// <returns>条码对应的完成工序ID；已是成品返回-2；不存在返回-1</returns>
        public static int GetCompleteProcedureID(string barcode)
        {
            // Checks three tables in turn: the in-production tables first, then the
            // finished-product table, returning at the first match.
            IDBConnection dbConnection = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            // Same connection lifecycle as the other query methods; both queries below run on the
            // one open connection.
            try
            {

                #region ExecuteDataset

                //参数
                dbConnection.Open();

                //SQL
                string strSql =
                                    @"select 
                                    FlowProcedureID as 
                                    CompleteProcedureID,
                                    ProductionDataID,
                                    ProcedureID
                                    from TP_PM_InProduction
                                    where 
                                    TP_PM_InProduction.BarCode=:BarCode
                                    union
                                    select 
                                     FlowProcedureID as 
                                    CompleteProcedureID,
                                    ProductionDataID,
                                    ProcedureID
                                    from Tp_Pm_Inproductiontrash
                                    where 
                                    Tp_Pm_Inproductiontrash.BarCode=:BarCode
                                    ";

                //参数
                IDataParameter[] parameters = 
                    {
                    new OracleParameter(":BarCode",OracleDbType.Varchar2 ,barcode,ParameterDirection.Input)
                    };
                // The UNION looks at TP_PM_InProduction and Tp_Pm_Inproductiontrash in one query
                // and drops rows that are equal in all three columns.
                DataSet ds = dbConnection.GetSqlResultToDs(strSql, parameters);
                // There is no ORDER BY, so when the barcode yields more than one row, which one
                // comes first is not fixed; that row's FlowProcedureID, aliased
                // CompleteProcedureID, is returned.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    // A null FlowProcedureID would make Convert.ToInt32 throw InvalidCastException
                    // rather than return a sentinel.
                    return Convert.ToInt32(ds.Tables[0].Rows[0]["CompleteProcedureID"]);
                }

                // Reached only when neither in-production table has the barcode; both the SQL and
                // a new parameter array are set up for the finished-product lookup.
                strSql =
                                      @"select 
                                    BarCode
                                    from TP_PM_FinishedProduct
                                    where 
                                    TP_PM_FinishedProduct.BarCode=:BarCode
                                    ";

                //参数
                parameters = 
                    new IDataParameter[]
                    {
                    new OracleParameter(":BarCode",OracleDbType.Varchar2 ,barcode,ParameterDirection.Input)
                    };
                // Only the presence of a row matters here; the selected BarCode value itself is
                // not read.
                DataSet dsFinishProduct = dbConnection.GetSqlResultToDs(strSql, parameters);
                if (dsFinishProduct != null && dsFinishProduct.Tables[0].Rows.Count > 0)
                {
                    // -2: the barcode exists only as a finished product, which keeps it distinct
                    // from an unknown barcode.
                    return -2;
                }

                // -1: the barcode is in none of the three tables.
                return -1;

                #endregion
            }
            catch (Exception ex)
            {
                // Rethrows after the finally block has closed the connection.
                throw ex;
            }
            finally
            {
                //执行成功后关闭数据库连接
                if (dbConnection.ConnState == ConnectionState.Open)
                {
                    // Closes only a connection that actually opened.
                    dbConnection.Close();
                }
            }
        }

        /// <summary>
        /// 根据生产数据编号删除该生产数据
        /// </summary>
        /// <param name="productionDataID">生产数据编号</param>
        /// <returns>影响的行数，为0时表示未删除</returns>
        public static int DeleteProductionDataByID(int productionDataID)
        {
            // idest adds up the rows updated by all five statements and is also the return value,
            // so after a rollback for zero matches the caller receives 0.
            int idest = 0;
            // A transaction is used instead of a plain connection so the five updates are
            // committed or rolled back as one unit.
            IDBTransaction dbTransaction = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                // Connect opens the connection the updates run on; the finally block disconnects
                // it only when it is still open.
                dbTransaction.Connect();

                // Nothing is physically removed: each of the five statements only sets ValueFlag
                // to 0 on the matching rows.
                string strPM_DefectMissedResponsible =
                                 @"update TP_PM_DefectMissedResponsible set ValueFlag=0
                                   where TP_PM_DefectMissedResponsible.Productiondefectid in
                                   (
                                    select ProductionDefectID from TP_PM_Defect where TP_PM_Defect.Productiondataid=:ProductionDataID
                                   )";

                string strPM_ProductionData =
                    @"update  TP_PM_ProductionData  set ValueFlag=0
                                    where 
                                    TP_PM_ProductionData.Productiondataid=:ProductionDataID
                                    ";

                string strPM_Defect =
                 @"update TP_PM_Defect set ValueFlag=0
                                   where TP_PM_Defect.Productiondataid =:ProductionDataID";

                string strPM_DefectResponsible =
                        @"update TP_PM_DefectResponsible set ValueFlag=0
                                   where TP_PM_DefectResponsible.Productiondefectid in
                                   (
                                    select ProductionDefectID from TP_PM_Defect where TP_PM_Defect.Productiondataid=:ProductionDataID
                                   )";

                string strPM_DefectImage =
                      @"update  TP_PM_DefectImage set ValueFlag=0
                                   where TP_PM_DefectImage.Productiondefectid in
                                   (
                                    select ProductionDefectID from TP_PM_Defect where TP_PM_Defect.Productiondataid=:ProductionDataID
                                     )";

                // The one parameter array is shared by all five updates, all of which filter on
                // the same production data ID.
                IDataParameter[] parameters = 
                     {
                    new OracleParameter(":ProductionDataID",OracleDbType.Int32 ,productionDataID,ParameterDirection.Input)
                    };

                // The tables reached through the TP_PM_Defect subquery can be updated in any order
                // relative to TP_PM_Defect, because the subquery does not test ValueFlag and still
                // finds the defects after strPM_Defect has run; that is why the missed-responsible
                // update can come last.
                idest += dbTransaction.ExecuteNonQuery(strPM_DefectImage, parameters);
                idest += dbTransaction.ExecuteNonQuery(strPM_DefectResponsible, parameters);
                idest += dbTransaction.ExecuteNonQuery(strPM_Defect, parameters);
                idest += dbTransaction.ExecuteNonQuery(strPM_ProductionData, parameters);
                idest += dbTransaction.ExecuteNonQuery(strPM_DefectMissedResponsible, parameters);
                // Commits only if at least one row matched. Example: one production row, two
                // defects, three responsible rows, one image and no missed-responsible rows give
                // 1+2+3+1+0 = 7, so it commits and returns 7. Rows already at ValueFlag 0 still
                // count, since Oracle reports every row the WHERE clause matches, so a second call
                // on the same ID returns the same total.
                if (idest > 0)
                {
                    dbTransaction.Commit();
                }
                else
                {
                    // An ID with no rows anywhere changes nothing, so the empty transaction is
                    // rolled back and 0 is returned.
                    dbTransaction.Rollback();
                }
            }
            catch (Exception ex)
            {
                // A failure in any update undoes the updates that ran before it in this call, so
                // no partial soft delete is left behind.
                dbTransaction.Rollback();
                // Rethrows after the rollback; the finally block then disconnects.
                throw ex;
            }
            finally
            {
                //执行成功后关闭数据库连接
                if (dbTransaction.ConnState == ConnectionState.Open)
                {
                    // Disconnect runs after Commit or Rollback, so the transaction is finished
                    // before the connection goes away.
                    dbTransaction.Disconnect();
                }
            }
            // Reached only when no exception occurred; the value is the row total whether the
            // transaction was committed or rolled back.
            return idest;

        }
    }
}
