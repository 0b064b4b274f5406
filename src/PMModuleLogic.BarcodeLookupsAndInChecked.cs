/*
 * Read-only Oracle lookups for production tracking, keyed by barcode, job, user, kiln car, account
 * or in-check header. Each public static method creates its own connection through ClsDbFactory
 * with DataManager.ConnectionString, opens it, runs one parameterized query and returns either the
 * DataSet from GetSqlResultToDs or an int taken from that set's first row. The methods share no
 * state, so they can be called in any order. Every method closes its connection in a finally
 * block, and only when ConnState reports Open. Barcode lookups read the in-production table and,
 * depending on the method, its trash table, the finished-product table or the grouting detail
 * table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Oracle.DataAccess.Client;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogic
    {
        /// <summary>
        /// Returns the grouting detail rows for one barcode, each with its logo columns. Because of
        /// the left join, a detail row whose logoid has no logo record still comes back, with null
        /// logo columns, and a barcode with no grouting detail yields an empty table.
        /// </summary>
        public static DataSet GetGroutingProducttByBarCode(string barcode)
        {
            // A new connection object is created on every call and is not opened until Open runs
            // inside the try, so nothing is shared across calls.
            IDBConnection iDB = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                iDB.Open();
                // The two scalar subqueries read ispublicbody for the same barcode from the
                // in-production and trash tables into separate columns. Each gives null when the
                // barcode is absent from that table, and Oracle raises an error if one matches
                // more than one row.
                string sql_pro = @"select 
                                    TP_PM_GroutingDailyDetail.UserCode as GroutingUserCode,
                                    TP_PM_GroutingDailyDetail.GroutingCount as GroutingNum,
                                    TP_PM_GroutingDailyDetail.GroutingMouldCode as MouldCode,
                                    TP_MST_Logo.logoid,
                                   TP_MST_Logo.logocode,
                                   TP_MST_Logo.logoname,
                                    (select tp_pm_inproduction.ispublicbody from 
                                     tp_pm_inproduction where tp_pm_inproduction.BarCode=:barcode) as ispublicbody,
                                     (select tp_pm_inproductiontrash.ispublicbody from 
                                     tp_pm_inproductiontrash where tp_pm_inproductiontrash.BarCode=:barcode) as ispublicbodyTrach,
                                    TP_PM_GroutingDailyDetail.Groutingdate
                                    from TP_PM_GroutingDailyDetail
                                    left join TP_MST_Logo
                                    on TP_PM_GroutingDailyDetail.logoid=TP_MST_Logo.logoid
                                    where TP_PM_GroutingDailyDetail.BarCode=:barcode";
                OracleParameter[] pro = new OracleParameter[]{
                  new OracleParameter(":barcode",barcode)
                };
                // A DataSet is a disconnected in-memory copy, so the finally block closing the
                // connection after this return leaves the returned rows usable.
                return iDB.GetSqlResultToDs(sql_pro, pro);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Close is attempted only when the connection actually reached the Open state, so
                // a failure inside Open itself does not lead to a second failure here.
                if (iDB.ConnState == ConnectionState.Open)
                {
                    iDB.Close();
                }
            }
        }
        /// <summary>
        /// 按职务获取人员
        /// </summary>
        /// <param name="jobs"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static DataSet GetDutyStaffByUserID(int jobs, SUserInfo sUserInfo)
        {
            IDBConnection iDB = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                iDB.Open();
                // Lists staff linked to user-staff rows with the given job id, ordered by
                // StaffCode. Because the filter on StaffStatus in (1,2) is in the where clause,
                // rows with no matching staff record drop out, since their null status fails the
                // test, so the left join acts like an inner join here.
                string strsql = @"select 
                             TP_HR_Staff.StaffID,TP_HR_Staff.StaffCode,TP_HR_Staff.StaffName,TP_HR_Staff.StaffStatus,TP_MST_UserStaff.UJobsID as SJobsID
                            from  TP_MST_UserStaff
                            left join TP_HR_Staff
                            on TP_MST_UserStaff.Staffid=TP_HR_Staff.Staffid
                            where TP_MST_UserStaff.Ujobsid=:jobs and TP_HR_Staff.StaffStatus in (1,2)
                            order by TP_HR_Staff.StaffCode
                                    ";
                OracleParameter[] parameters = new OracleParameter[]{
                    new OracleParameter(":jobs",OracleDbType.Int32,jobs,ParameterDirection.Input)};

                return iDB.GetSqlResultToDs(strsql, parameters);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (iDB.ConnState == ConnectionState.Open)
                {
                    iDB.Close();
                }
            }
        }
        /// <summary>
        /// 遗段人员
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static DataSet GetMissedStaffByUserID(int userid, SUserInfo sUserInfo)
        {
            IDBConnection iDB = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                iDB.Open();
                // Returns every user-staff link for one user. It carries both the link's job id as
                // UJobsID and the staff record's own Jobs value as SJobsID, so the two can be
                // compared row by row. There is no status filter, and a link with no staff record
                // still appears, with null staff columns.
                string strsql = @"select 
                             TP_HR_Staff.StaffID,TP_HR_Staff.StaffCode,TP_HR_Staff.StaffName,TP_HR_Staff.StaffStatus,TP_MST_UserStaff.UJobsID as UJobsID,TP_HR_Staff.Jobs as SJobsID
                            from  TP_MST_UserStaff
                            left join TP_HR_Staff
                            on TP_MST_UserStaff.Staffid=TP_HR_Staff.Staffid
                            where TP_MST_UserStaff.Userid=:userid
                                    ";
                OracleParameter[] parameters = new OracleParameter[]{
                    new OracleParameter(":userid",OracleDbType.Int32,userid,ParameterDirection.Input)};

                return iDB.GetSqlResultToDs(strsql, parameters);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (iDB.ConnState == ConnectionState.Open)
                {
                    iDB.Close();
                }
            }
        }

        /// <summary>
        /// 按职务和用户ID获取人员
        /// </summary>
        /// <param name="jobs"></param>
        /// <param name="sUserInfo"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public static DataSet GetDutyStaffByUserJobsID(int jobs, SUserInfo sUserInfo, int userid)
        {
            IDBConnection iDB = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                iDB.Open();
                // Both the job id and the user id must match the user-staff row. Unlike
                // GetDutyStaffByUserID, there is no status filter and no ordering, so inactive
                // staff are included and row order is whatever Oracle returns.
                string strsql = @"select 
                             TP_HR_Staff.StaffID,TP_HR_Staff.StaffCode,TP_HR_Staff.StaffName,TP_HR_Staff.StaffStatus,TP_MST_UserStaff.UJobsID as SJobsID
                            from  TP_MST_UserStaff
                            left join TP_HR_Staff
                            on TP_MST_UserStaff.Staffid=TP_HR_Staff.Staffid
                            where TP_MST_UserStaff.Ujobsid=:jobs and  TP_MST_UserStaff.Userid=:userid
                                    ";
                OracleParameter[] parameters = new OracleParameter[]{
                    new OracleParameter(":jobs",OracleDbType.Int32,jobs,ParameterDirection.Input),
                new OracleParameter(":userid",OracleDbType.Int32,userid,ParameterDirection.Input)};

                return iDB.GetSqlResultToDs(strsql, parameters);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (iDB.ConnState == ConnectionState.Open)
                {
                    iDB.Close();
                }
            }
        }
        /// <summary>
        /// Looks up the special repair flag for a barcode across the in-production, trash and
        /// finished-product tables. UNION removes duplicates, so a barcode present in two tables
        /// with the same flag yields one row. Differing flags yield several rows with no defined
        /// order, and the method uses the first.
        /// </summary>
        public static int GetSpecialRepairflagByBarcode(string barcode, SUserInfo sUserInfo)
        {
            IDBConnection iDB = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                iDB.Open();
                string strsql = @"select 
                                    SpecialRepairflag
                                    from tp_pm_inproduction where barcode=:barcode
                                    union
                                    select
                                    SpecialRepairflag from 
                                     tp_pm_inproductiontrash where barcode=:barcode
                                     union
                                      select
                                    SpecialRepairflag from 
                                     tp_pm_finishedproduct where barcode=:barcode

                                    ";
                OracleParameter[] parameters = new OracleParameter[]{
                    new OracleParameter(":barcode",OracleDbType.Varchar2,barcode,ParameterDirection.Input)};

                DataSet ds = iDB.GetSqlResultToDs(strsql, parameters);
                // The first table of the result is read directly once the set is not null. No
                // matching row in any of the three tables gives the default of 0.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    // Convert.ToInt32 on a DBNull value throws InvalidCastException, so a null
                    // flag in the first row surfaces as an exception rather than 0.
                    return Convert.ToInt32(ds.Tables[0].Rows[0]["SpecialRepairflag"]);
                }

                return 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (iDB.ConnState == ConnectionState.Open)
                {
                    iDB.Close();
                }
            }
        }
        /// <summary>
        /// 窑车信息
        /// </summary>
        /// <param name="KilnCarID"></param>
        /// <returns></returns>
        public static DataSet GetKilnCarGoodsByKilnCarID(int KilnCarID)
        {
            IDBConnection iDB = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                iDB.Open();
                // Lists the goods on one kiln car with kiln, car, position text, grouting and logo
                // details. All joins are left joins, so a goods row survives missing master data
                // with null columns. The position id is resolved to Dictionaryvalue through the
                // data dictionary. max() keeps the ispublicbody subquery to at most one value per
                // barcode, and distinct collapses rows only when every selected column is
                // identical.
                string strsql = @"select distinct
                                        TP_PM_KilnCarGoods.Barcode,
                                         TP_MST_Goods.Goodsid,
                                        TP_MST_Goods.Goodscode,
                                        TP_MST_Goods.Goodsname,
                                        TP_PM_KilnCarGoods.Userid,
                                        TP_PM_KilnCarGoods.Usercode,
                                        TP_PM_KilnCarGoods.Username,
                                        TP_MST_KilnCar.Kilncarname,
                                        TP_MST_KilnCar.Kilncarcode,
                                        TP_MST_Kiln.KilnName,
                                        TP_MST_Kiln.KilnCode,
                                        TP_MST_KilnCar.Kilnid,
                                        TP_MST_KilnCar.KilnCarid,
                                        TP_PM_KilnCarGoods.KilnCarPosition,
                                        TP_MST_DataDictionary.Dictionaryvalue,
                                        TP_PM_GroutingDailyDetail.UserCode as GroutingUserCode,
                                        TP_PM_GroutingDailyDetail.GroutingCount as GroutingNum,
                                        TP_PM_GroutingDailyDetail.GroutingMouldCode as MouldCode,
                                        (select max(tp_pm_inproduction.ispublicbody) from 
                                         tp_pm_inproduction where tp_pm_inproduction.BarCode=TP_PM_KilnCarGoods.Barcode) as ispublicbody,
                                        TP_PM_GroutingDailyDetail.Groutingdate,
                                        tp_mst_logo.logoid,
                                        tp_mst_logo.logocode,
                                        tp_mst_logo.logoname
                                        from 
                                        TP_PM_KilnCarGoods
                                        left join TP_MST_Goods
                                        on TP_PM_KilnCarGoods.Goodsid=TP_MST_Goods.Goodsid
                                        left join TP_MST_KilnCar
                                        on TP_PM_KilnCarGoods.Kilncarid=TP_MST_KilnCar.Kilncarid
                                        left join TP_MST_Kiln
                                        on TP_MST_KilnCar.Kilnid=TP_MST_Kiln.Kilnid
                                        left join TP_MST_DataDictionary
                                        on 	TP_PM_KilnCarGoods.KilnCarPosition=TP_MST_DataDictionary.Dictionaryid
                                        left join TP_PM_GroutingDailyDetail
                                        on TP_PM_KilnCarGoods.Barcode=TP_PM_GroutingDailyDetail.BarCode
                                        left join tp_mst_logo
                                        on TP_PM_GroutingDailyDetail.logoid=tp_mst_logo.logoid
                                        where TP_PM_KilnCarGoods.KilnCarID=:KilnCarID
                                    ";
                OracleParameter[] parameters = new OracleParameter[]{
                    new OracleParameter(":KilnCarID",OracleDbType.Int32,KilnCarID,ParameterDirection.Input)};

                return iDB.GetSqlResultToDs(strsql, parameters);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (iDB.ConnState == ConnectionState.Open)
                {
                    iDB.Close();
                }
            }
        }

        /// <summary>
        /// 注浆信息
        /// </summary>
        /// <param name="barcode"></param>
        /// <returns></returns>
        public static DataSet GetBarCodeInGroutingDailyDetail(string barcode)
        {
            IDBConnection iDB = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                iDB.Open();
                // Returns the grouting detail for a barcode together with the grouting line's
                // GMouldTypeID, which is null when the line is missing. IsPublicBody and IsReFire
                // are the constant 0 here, so this result carries those column names but never
                // reads the flags from any table.
                string strsql = @"select TP_PM_GroutingDailyDetail.GoodsID,TP_PM_GroutingDailyDetail.GoodsCode,TP_PM_GroutingDailyDetail.GoodsName
                                    ,TP_PM_GroutingDailyDetail.GroutingDailyID,TP_PM_GroutingDailyDetail.GroutingDailyDetailID
                                    ,TP_PM_GroutingDailyDetail.GroutingDate,TP_PM_GroutingDailyDetail.GroutingLineID,TP_PM_GroutingDailyDetail.GroutingLineCode
                                    ,TP_PM_GroutingDailyDetail.GroutingLineName
                                    ,TP_PM_GroutingDailyDetail.GroutingLineDetailID,TP_PM_GroutingDailyDetail.GroutingMouldCode,TP_PM_GroutingDailyDetail.MouldCode
                                    ,TP_PM_GroutingDailyDetail.UserID as GroutingUserID
                                    ,TP_PM_GroutingDailyDetail.UserCode as GroutingUserCode
                                    ,TP_PM_GroutingDailyDetail.GroutingCount as GroutingNum
                                    ,0 as IsPublicBody
                                    ,0 as IsReFire
                                    ,TP_PC_GroutingLine.GMouldTypeID
                                    ,TP_PM_GroutingDailyDetail.SpecialRepairFlag
                                    from TP_PM_GroutingDailyDetail 
                                    left join TP_PC_GroutingLine
                                    on TP_PM_GroutingDailyDetail.GroutingLineID=TP_PC_GroutingLine.GroutingLineID
                                    where TP_PM_GroutingDailyDetail.barcode=:barcode";
                OracleParameter[] parameters = new OracleParameter[]{
                    new OracleParameter(":barcode",OracleDbType.Varchar2,barcode,ParameterDirection.Input)};

                return iDB.GetSqlResultToDs(strsql, parameters);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (iDB.ConnState == ConnectionState.Open)
                {
                    iDB.Close();
                }
            }
        }
        /// <summary>
        /// 获取在产数据ID
        /// </summary>
        /// <param name="barcode"></param>
        /// <returns></returns>
        public static int GetCompleteProductionDataID(string barcode)
        {
            IDBConnection iDB = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                iDB.Open();
                // Finds the production data id for a barcode in either the in-production or the
                // trash table. For example, a barcode found only in trash with id 57 returns 57. A
                // barcode in neither returns 0, and if both tables hold different ids the first
                // row of the unordered union wins.
                string strsql = @"select 
                                    ProductionDataID
                                    from TP_PM_InProduction
                                    where 
                                    TP_PM_InProduction.BarCode=:BarCode
                                    union
                                    select
                                    ProductionDataID
                                    from Tp_Pm_Inproductiontrash
                                    where 
                                    Tp_Pm_Inproductiontrash.BarCode=:BarCode
                                    ";
                OracleParameter[] parameters = new OracleParameter[]{
                    new OracleParameter(":BarCode",OracleDbType.Varchar2,barcode,ParameterDirection.Input)};

                DataSet ds = iDB.GetSqlResultToDs(strsql, parameters);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    return Convert.ToInt32(ds.Tables[0].Rows[0]["ProductionDataID"]);
                }

                return 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (iDB.ConnState == ConnectionState.Open)
                {
                    iDB.Close();
                }
            }
        }

        /// <summary>
        /// Unlike GetCompleteProductionDataID, this reads only the in-production table, so a
        /// barcode that is only in trash gives an empty table.
        /// </summary>
        public static DataSet GetInProductionDataList(string barcode)
        {
            IDBConnection iDB = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                iDB.Open();
                string strsql = @"select 
                                    BarCode,
                                    FlowProcedureID,
                                    FlowProcedureTime,
                                    ProcedureID,
                                    ProcedureTime,
                                    ProductionDataID,
                                    IsReFire,
                                    SpecialRepairFlag
                                    from TP_PM_InProduction
                                    where 
                                    TP_PM_InProduction.BarCode=:BarCode
                                    ";
                OracleParameter[] parameters = new OracleParameter[]{
                    new OracleParameter(":BarCode",OracleDbType.Varchar2,barcode,ParameterDirection.Input)};

                return iDB.GetSqlResultToDs(strsql, parameters);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (iDB.ConnState == ConnectionState.Open)
                {
                    iDB.Close();
                }
            }
        }
        public static int CheckScrapProduct(string barcode)
        {
            IDBConnection iDB = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                iDB.Open();
                // Only scrap rows with auditstatus 0 or 1, valueflag 1, goodsleveltypeid 8 and
                // recyclingflag 0 qualify, so a returned value is always 0 or 1.
                string strsql = @"select auditstatus from tp_pm_scrapproduct where auditstatus in(0,1) and valueflag=1 and goodsleveltypeid=8 and barcode=:barcode and recyclingflag=0";
                OracleParameter[] parameters = new OracleParameter[]{
                    new OracleParameter(":barcode",OracleDbType.Varchar2,barcode,ParameterDirection.Input)};

                DataSet ds = iDB.GetSqlResultToDs(strsql, parameters);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    return Convert.ToInt32(ds.Tables[0].Rows[0]["auditstatus"]);
                }
                // -100 is the result when no qualifying scrap row exists, chosen outside the 0 and
                // 1 range so callers can tell it apart from either audit status.
                return -100;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (iDB.ConnState == ConnectionState.Open)
                {
                    iDB.Close();
                }
            }
        }
        /// <summary>
        /// 获取进度明细PDA
        /// </summary>
        /// <param name="barcode"></param>
        /// <returns></returns>
        public static DataSet GetCompleteProcedureIDPDA(string barcode)
        {
            IDBConnection iDB = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                iDB.Open();
                // Returns progress rows for a barcode from both the in-production and trash
                // tables, with FlowProcedureID renamed CompleteProcedureID. OPTimeStamp is
                // returned both raw and as text in the to_char mask, which has no separator
                // between the two-digit year and the 12-hour hour. UNION drops rows that are
                // identical in all columns.
                string strsql = @"select 
                                    FlowProcedureID as 
                                    CompleteProcedureID,
                                    ProductionDataID,
                                    ProcedureID,
                                    OPTimeStamp,
                                    to_char(OPTimeStamp,'DD-MM-YYHH12.MI.SS.FFAM') as ConvertOPTimeStamp
                                    from TP_PM_InProduction
                                    where 
                                    TP_PM_InProduction.BarCode=:BarCode
                                    union
                                    select 
                                     FlowProcedureID as 
                                    CompleteProcedureID,
                                    ProductionDataID,
                                    ProcedureID,
                                    OPTimeStamp,
                                    to_char(OPTimeStamp,'DD-MM-YYHH12.MI.SS.FFAM') as ConvertOPTimeStamp
                                    from Tp_Pm_Inproductiontrash
                                    where 
                                    Tp_Pm_Inproductiontrash.BarCode=:BarCode
                                    ";
                OracleParameter[] parameters = new OracleParameter[]{
                    new OracleParameter(":BarCode",OracleDbType.Varchar2,barcode,ParameterDirection.Input)};

                return iDB.GetSqlResultToDs(strsql, parameters);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (iDB.ConnState == ConnectionState.Open)
                {
                    iDB.Close();
                }
            }
        }

        /// <summary>
        /// GetGoodsInfoBybarcode
        /// </summary>
        /// <param name="barcode"></param>
        /// <returns></returns>
        public static DataSet GetGoodsInfoBybarcode(string barcode)
        {
            IDBConnection iDB = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                iDB.Open();

                // Returns goods and grouting details for a barcode from the grouting detail table
                // with its logo. SpecialRepairFlag and IsReFire come from scalar subqueries on the
                // in-production table, so they are null when the barcode is not in production, and
                // Oracle raises an error if either subquery matches more than one row.
                string strsql = @"select 
                                    GoodsID,GoodsCode,GoodsName,
                                     (
                                    select 
                                    TP_PM_InProduction.SpecialRepairFlag
                                    from TP_PM_InProduction
                                    where TP_PM_InProduction.BarCode=:BarCode
                                    ) SpecialRepairFlag,
                                     (
                                    select 
                                    TP_PM_InProduction.IsReFire
                                    from TP_PM_InProduction
                                    where TP_PM_InProduction.BarCode=:BarCode
                                    ) IsReFire,
                                    tp_mst_logo.logoid,
                                    tp_mst_logo.logocode,
                                    tp_mst_logo.logoname,
                                    TP_PM_GroutingDailyDetail.UserCode,
                                    TP_PM_GroutingDailyDetail.GroutingMouldCode as MouldCode,
                                    TP_PM_GroutingDailyDetail.GroutingCount,
                                    TP_PM_GroutingDailyDetail.GroutingDate
                                    from TP_PM_GroutingDailyDetail
                                    left join tp_mst_logo
                                    on TP_PM_GroutingDailyDetail.logoid=tp_mst_logo.logoid
                                    where 
                                    TP_PM_GroutingDailyDetail.BarCode=:BarCode
                                    ";
                OracleParameter[] parameters = new OracleParameter[]{
                    new OracleParameter(":BarCode",OracleDbType.Varchar2,barcode,ParameterDirection.Input)};

                return iDB.GetSqlResultToDs(strsql, parameters);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (iDB.ConnState == ConnectionState.Open)
                {
                    iDB.Close();
                }
            }
        }

        /// <summary>
        /// 获取入库验收详细信息
        /// </summary>
        /// <returns></returns>
        public static DataSet GetInCheckedDetail(string ProcedureIDS, SUserInfo sUserInfo)
        {
            IDBConnection iDB = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                iDB.Open();
                // The base query returns every in-production row for the caller's account along
                // with the name of its flow procedure. The procedure name is null when no
                // procedure record matches.
                string strsql = @"select 
                                    TP_PM_InProduction.BarCode,
                                    TP_PM_InProduction.ProductionLineID,
                                    TP_PM_InProduction.ProductionLineCode,
                                    TP_PM_InProduction.ProductionLineName,
                                    TP_PM_InProduction.FlowProcedureID,
                                    TP_PM_InProduction.ProcedureID,
                                    TP_PM_InProduction.ProcedureModel,
                                    TP_PM_InProduction.ModelType,
                                    TP_PM_InProduction.GoodsID,
                                    TP_PM_InProduction.GoodsCode,
                                    TP_PM_InProduction.GoodsName,
                                    TP_PM_InProduction.GroutingDate,
                                    TP_PM_InProduction.GroutingLineCode,
                                    TP_PM_InProduction.GroutingLineName,
                                    TP_PM_InProduction.GroutingMouldCode,
                                    TP_PM_InProduction.GroutingUserCode,
                                    TP_PM_InProduction.GroutingNum,
                                    TP_PM_InProduction.KilnCode,
                                    TP_PM_InProduction.KilnName,
                                    TP_PM_InProduction.KilnCarCode,
                                    TP_PM_InProduction.KilnCarName,
                                    TP_PM_InProduction.IsPublicBody,
                                    TP_PM_InProduction.IsReFire,
                                    TP_PM_InProduction.SpecialRepairFlag,
                                    TP_PC_Procedure.ProcedureName
                                    from TP_PM_InProduction
                                    left join TP_PC_Procedure
                                    on  TP_PM_InProduction.FlowProcedureID=TP_PC_Procedure.ProcedureID where TP_PM_InProduction.accountid=:accountid
                                    ";
                // A list is used so the procedure filter parameter can be appended only when that
                // filter is added to the SQL.
                List<OracleParameter> listParameters = new List<OracleParameter>();
                listParameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input));
                // A null or empty ProcedureIDS adds no filter, so the whole account's
                // in-production rows are returned.
                if (!String.IsNullOrEmpty(ProcedureIDS))//工序ID列表
                {
                    // The verbatim SQL ends in whitespace, so the appended AND joins cleanly.
                    // Wrapping both the list and the id in commas makes instr match whole ids
                    // only. For example, with "3,15" the text ",3,15," contains ",15," for id 15
                    // but not ",5," for id 5.
                    strsql = strsql + "AND instr(','||:ProcedureIDS||',',','||TP_PM_InProduction.FlowProcedureID||',')>0 ";
                    listParameters.Add(new OracleParameter(":ProcedureIDS", OracleDbType.NVarchar2, ProcedureIDS, ParameterDirection.Input));
                }
                return iDB.GetSqlResultToDs(strsql, listParameters.ToArray());
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (iDB.ConnState == ConnectionState.Open)
                {
                    iDB.Close();
                }
            }
        }

        /// <summary>
        /// 获取入库验收主表
        /// </summary>
        /// <returns></returns>
        public static DataSet GetInCheckedList(SUserInfo sUserInfo)
        {
            IDBConnection iDB = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                iDB.Open();
                // Returns only the in-check headers of the caller's account that have ValueFlag 1.
                string strsql = @"select InCheckedID,InCheckedNo,AccountDate from TP_PM_InChecked where accountid=:accountid and ValueFlag=1";
                List<OracleParameter> listParameters = new List<OracleParameter>();
                listParameters.Add(new OracleParameter(":accountid", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input));
                return iDB.GetSqlResultToDs(strsql, listParameters.ToArray());
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (iDB.ConnState == ConnectionState.Open)
                {
                    iDB.Close();
                }
            }
        }

        /// <summary>
        /// 获取入库验收员工
        /// </summary>
        /// <returns></returns>
        public static DataSet GetInCheckedUserList(int InCheckedID, SUserInfo sUserInfo)
        {
            IDBConnection iDB = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                iDB.Open();
                // Returns the users recorded against one in-check header. The left join fills
                // UserName from the user master and leaves it null when the user id has no user
                // record.
                string strsql = @"select tp_pm_incheckeduser.InCheckedID,tp_pm_incheckeduser.UserID,tp_pm_incheckeduser.UserCode,
                                        tp_mst_user.UserName     from tp_pm_incheckeduser 
                                    left join tp_mst_user on tp_pm_incheckeduser.userid=tp_mst_user.userid
                                    where tp_pm_incheckeduser.InCheckedID=:InCheckedID";
                List<OracleParameter> listParameters = new List<OracleParameter>();
                listParameters.Add(new OracleParameter(":InCheckedID", OracleDbType.Int32, InCheckedID, ParameterDirection.Input));
                return iDB.GetSqlResultToDs(strsql, listParameters.ToArray());
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (iDB.ConnState == ConnectionState.Open)
                {
                    iDB.Close();
                }
            }
        }
    }
}
