/*
 * Runs read-only queries against the Oracle database for semi-check records, their defects, staff
 * linked to a user, scrap recycling flags and grouting daily reports. Each method builds its own
 * connection from ClsDbFactory and DataManager.ConnectionString, opens it, runs either inline
 * parameterized SQL or a stored procedure that hands rows back through an output ref cursor, and
 * closes the connection in a finally block. The methods share no state beyond the connection
 * string, so they can be called in any order. Most queries are scoped by the AccountID of the
 * passed user. On an empty result, some methods return null and others return the DataSet
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Basics.Library;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Oracle.DataAccess.Client;
using System.Text;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogic
    {
        #region 半检

        /// <summary>
        /// 获取半检
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="sUserInfo"></param>
        public static DataSet GetSemiCheck(SemiCheckEntity entity, SUserInfo sUserInfo)
        {
            // A new connection is made on each call. The finally block closes it only when
            // ConnState reports Open, so a failure inside Open leaves nothing to close.
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                conn.Open();

                #region get param

                // The parameter list grows in step with strSql: every optional filter below
                // appends both its SQL clause and its matching bind parameter, so the two stay
                // consistent.
                List<OracleParameter> parmList = new List<OracleParameter>();

                //公用
                parmList.Add(new OracleParameter(":AccountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input));

                // Every join is a left join, so a semi-check row is kept even when its procedure,
                // goods, check types, daily detail or logo are missing; those columns then come
                // back null. GoodsType2 is the type whose code equals the first six characters of
                // the goods type's code, and its name is returned as LevelGoodsTypeName.
                // BackOutFlag is decoded so that '0' shows as 正常 and any other value, null
                // included, shows as 撤销.
                String strSql = @"select 
                                    SemiCheck.SemiCheckID,
                                    CProcedure.ProcedureName as CProcedureName,
                                    SemiCheck.ProcedureTime,
                                    SemiCheck.UserCode,
                                    GoodsType2.GoodsTypeName as LevelGoodsTypeName,
                                    GoodsType.GoodsTypeName,
                                    Goods.GoodsCode,
                                    SemiCheck.BarCode,
                                    -- 复检后不显示半检状态
                                    SemiCheckType.SemiCheckTypeName,
                                    --decode(SemiCheck.ReSemiCheckType, 0, SemiCheckType.SemiCheckTypeName, '已复检') SemiCheckTypeName
                                    SemiCheck.SemiCheckUserCode,
                                    SemiCheck.SemiCheckTime,
                                    ReSemiCheckType.ReSemiCheckTypeName,
                                    SemiCheck.ReSemiCheckUserCode,
                                    SemiCheck.ReSemiCheckTime,
                                    decode(SemiCheck.BackOutFlag,'0','正常','撤销') as BackOutFlag,
                                    SemiCheck.BackOutUserCode,
                                    SemiCheck.BackOutTime,
                                    SemiCheck.GroutingUserCode,
                                    SemiCheck.GroutingDate,
                                    GroutingDailyDetail.DeliverTime,
                                    logo.logoName,
                                    RProcedure.ProcedureName as RProcedureName,
                                    SemiCheck.ReworkUserCode
                                    from  TP_PM_SemiCheck SemiCheck
                                    left join TP_PC_Procedure CProcedure
                                    on SemiCheck.ProcedureID=CProcedure.ProcedureID
                                    left join TP_MST_Goods Goods
                                    on SemiCheck.GoodsID=Goods.GoodsID
                                    left join TP_MST_GoodsType GoodsType
                                    on Goods.GoodsTypeID=GoodsType.GoodsTypeID
                                    left join TP_MST_GoodsType GoodsType2
                                    on GoodsType2.accountid=GoodsType.accountid
                                    and GoodsType2.GoodsTypecode=substr(GoodsType.GoodsTypecode,1,6)
                                    left join TP_SYS_SemiCheckType SemiCheckType
                                    on SemiCheck.SemiCheckType=SemiCheckType.SemiCheckTypeID
                                    left join TP_SYS_ReSemiCheckType ReSemiCheckType
                                    on SemiCheck.ReSemiCheckType=ReSemiCheckType.ReSemiCheckTypeID
                                    left join TP_PM_GroutingDailyDetail GroutingDailyDetail
                                    on GroutingDailyDetail.GroutingDailyDetailID=SemiCheck.GroutingDailyDetailID
                                    left join TP_MST_Logo logo
                                    on GroutingDailyDetail.LogoID=logo.LogoID
                                    left join TP_PC_Procedure RProcedure
                                    on SemiCheck.ReworkProcedureID=RProcedure.ProcedureID
                                    where SemiCheck.AccountID=:AccountID
                                    ";

                // This is a comma-list membership test. Both the list and the ID are wrapped in
                // commas so only whole entries match. For example, list "1,13" becomes ",1,13,":
                // ID 13 gives ",13," and is found, while ID 3 gives ",3," and is not. A null or
                // empty list skips the filter entirely.
                if (!String.IsNullOrEmpty(entity.CProcedureIDS))
                {
                    strSql += " AND instr(','||:CProcedureIDS||',',','||SemiCheck.ProcedureID||',')>0 ";
                    parmList.Add(new OracleParameter(":CProcedureIDS", OracleDbType.NVarchar2, entity.CProcedureIDS, ParameterDirection.Input));

                }
                // The date bounds are inclusive and independent of each other, so a start with no
                // end, or an end with no start, gives an open-ended range. The same holds for
                // every later Start/End pair.
                if (entity.CDateTimeStart != null)
                {
                    strSql += " AND SemiCheck.ProcedureTime >= :CDateTimeStart ";
                    parmList.Add(new OracleParameter(":CDateTimeStart", OracleDbType.Date, entity.CDateTimeStart.Value, ParameterDirection.Input));
                }
                if (entity.CDateTimeEnd != null)
                {
                    strSql += " AND SemiCheck.ProcedureTime <= :CDateTimeEnd ";
                    parmList.Add(new OracleParameter(":CDateTimeEnd", OracleDbType.Date, entity.CDateTimeEnd.Value, ParameterDirection.Input));
                }
                // The test instr(...)>0 is a contains match: a user code of "A12" is found by the
                // input "12" as well as by "A1". A null column gives a null instr, so those rows
                // drop out.
                if (!String.IsNullOrEmpty(entity.CUserCode))
                {
                    strSql += @"  AND instr(SemiCheck.UserCode,:UserCode)>0";
                    parmList.Add(new OracleParameter(":UserCode", OracleDbType.NVarchar2, entity.CUserCode, ParameterDirection.Input));
                }

                // The test instr(...)=1 is a prefix match. A parent type code therefore also
                // selects every goods type whose code starts with it: input "0101" matches
                // "010105" but not "020101".
                if (!String.IsNullOrEmpty(entity.GoodsTypeCode))
                {
                    strSql += " AND instr(GoodsType.GoodsTypeCode,:GoodsTypeCode)=1 ";
                    parmList.Add(new OracleParameter(":GoodsTypeCode", OracleDbType.NVarchar2, entity.GoodsTypeCode, ParameterDirection.Input));
                }
                // This is a contains match on the goods code, like the user code filters.
                if (!String.IsNullOrEmpty(entity.GoodsCode))
                {
                    strSql += @"  AND instr(Goods.GoodsCode,:GoodsCode)>0";
                    parmList.Add(new OracleParameter(":GoodsCode", OracleDbType.NVarchar2, entity.GoodsCode, ParameterDirection.Input));
                }
                // This is a contains match on the grouting user code. Rows with no grouting user
                // are excluded once the filter is set.
                if (!String.IsNullOrEmpty(entity.GroutingUserCode))
                {
                    strSql += @"  AND instr(SemiCheck.GroutingUserCode,:GroutingUserCode)>0";
                    parmList.Add(new OracleParameter(":GroutingUserCode", OracleDbType.NVarchar2, entity.GroutingUserCode, ParameterDirection.Input));
                }
                // The grouting date range is inclusive and compared against the semi-check row's
                // own GroutingDate.
                if (entity.GroutingDateTimeStart != null)
                {
                    strSql += " AND SemiCheck.GroutingDate >= :GroutingDateTimeStart ";
                    parmList.Add(new OracleParameter(":GroutingDateTimeStart", OracleDbType.Date, entity.GroutingDateTimeStart.Value, ParameterDirection.Input));
                }
                if (entity.GroutingDateTimeEnd != null)
                {
                    strSql += " AND SemiCheck.GroutingDate <= :GroutingDateTimeEnd ";
                    parmList.Add(new OracleParameter(":GroutingDateTimeEnd", OracleDbType.Date, entity.GroutingDateTimeEnd.Value, ParameterDirection.Input));
                }
                // The delivery range tests the joined daily detail row. A semi-check with no
                // matching detail has a null DeliverTime and is excluded as soon as either
                // delivery bound is given.
                if (entity.DeliveryDateTimeStart != null)
                {
                    strSql += " AND GroutingDailyDetail.DeliverTime >= :DeliveryDateTimeStart ";
                    parmList.Add(new OracleParameter(":DeliveryDateTimeStart", OracleDbType.Date, entity.DeliveryDateTimeStart.Value, ParameterDirection.Input));
                }
                if (entity.DeliveryDateTimeEnd != null)
                {
                    strSql += " AND GroutingDailyDetail.DeliverTime <= :DeliveryDateTimeEnd ";
                    parmList.Add(new OracleParameter(":DeliveryDateTimeEnd", OracleDbType.Date, entity.DeliveryDateTimeEnd.Value, ParameterDirection.Input));
                }
                // This uses the same comma-wrapped membership test as the procedure IDs, so
                // several check types can be selected at once, e.g. "1,2".
                if (!String.IsNullOrEmpty(entity.SemiCheckType))
                {
                    strSql += " AND instr(','||:SemiCheckType||',',','||SemiCheck.SemiCheckType||',')>0 ";
                    parmList.Add(new OracleParameter(":SemiCheckType", OracleDbType.NVarchar2, entity.SemiCheckType, ParameterDirection.Input));
                }
                // The semi-check time bounds are inclusive, and each is applied only when
                // supplied.
                if (entity.SemiCheckDateTimeStart != null)
                {
                    strSql += " AND SemiCheck.SemiCheckTime >= :SemiCheckDateTimeStart ";
                    parmList.Add(new OracleParameter(":SemiCheckDateTimeStart", OracleDbType.Date, entity.SemiCheckDateTimeStart.Value, ParameterDirection.Input));
                }
                if (entity.SemiCheckDateTimeEnd != null)
                {
                    strSql += " AND SemiCheck.SemiCheckTime <= :SemiCheckDateTimeEnd ";
                    parmList.Add(new OracleParameter(":SemiCheckDateTimeEnd", OracleDbType.Date, entity.SemiCheckDateTimeEnd.Value, ParameterDirection.Input));
                }
                // This is a contains match on the user code that performed the semi-check.
                if (!String.IsNullOrEmpty(entity.SemiCheckUserCode))
                {
                    strSql += @"  AND instr(SemiCheck.SemiCheckUserCode,:SemiCheckUserCode)>0";
                    parmList.Add(new OracleParameter(":SemiCheckUserCode", OracleDbType.NVarchar2, entity.SemiCheckUserCode, ParameterDirection.Input));
                }
                // This is a comma-list membership test on the rework procedure. Rows with no
                // rework procedure give ",," and never match a non-empty list.
                if (!String.IsNullOrEmpty(entity.RProcedureIDS))
                {
                    strSql += " AND instr(','||:RProcedureIDS||',',','||SemiCheck.ReworkProcedureID||',')>0 ";
                    parmList.Add(new OracleParameter(":RProcedureIDS", OracleDbType.NVarchar2, entity.RProcedureIDS, ParameterDirection.Input));

                }
                // This is a contains match on the rework user code.
                if (!String.IsNullOrEmpty(entity.ReworkUserCode))
                {
                    strSql += @"  AND instr(SemiCheck.ReworkUserCode,:ReworkUserCode)>0";
                    parmList.Add(new OracleParameter(":ReworkUserCode", OracleDbType.NVarchar2, entity.ReworkUserCode, ParameterDirection.Input));
                }
                // This is a comma-list membership test on the re-check type, built the same way as
                // the semi-check type filter.
                if (!String.IsNullOrEmpty(entity.ReSemiCheckType))
                {
                    strSql += " AND instr(','||:ReSemiCheckType||',',','||SemiCheck.ReSemiCheckType||',')>0 ";
                    parmList.Add(new OracleParameter(":ReSemiCheckType", OracleDbType.NVarchar2, entity.ReSemiCheckType, ParameterDirection.Input));

                }
                // The re-check time bounds are inclusive. Rows that were never re-checked have a
                // null time and drop out once either bound is set.
                if (entity.ReSemiCheckDateTimeStart != null)
                {
                    strSql += " AND SemiCheck.ReSemiCheckTime >= :ReSemiCheckDateTimeStart ";
                    parmList.Add(new OracleParameter(":ReSemiCheckDateTimeStart", OracleDbType.Date, entity.ReSemiCheckDateTimeStart.Value, ParameterDirection.Input));
                }
                if (entity.ReSemiCheckDateTimeEnd != null)
                {
                    strSql += " AND SemiCheck.ReSemiCheckTime <= :ReSemiCheckDateTimeEnd ";
                    parmList.Add(new OracleParameter(":ReSemiCheckDateTimeEnd", OracleDbType.Date, entity.ReSemiCheckDateTimeEnd.Value, ParameterDirection.Input));
                }
                // This is a contains match on the re-check user code.
                if (!String.IsNullOrEmpty(entity.ReSemiCheckUserCode))
                {
                    strSql += @"  AND instr(SemiCheck.ReSemiCheckUserCode,:ReSemiCheckUserCode)>0";
                    parmList.Add(new OracleParameter(":ReSemiCheckUserCode", OracleDbType.NVarchar2, entity.ReSemiCheckUserCode, ParameterDirection.Input));
                }
                // BackOutFlag is matched as a comma list against the raw stored flag, not the
                // decoded text, so callers pass values such as "0" or "0,1".
                if (!String.IsNullOrEmpty(entity.BackOutFlag))
                {
                    strSql += " AND instr(','||:BackOutFlag||',',','||SemiCheck.BackOutFlag||',')>0 ";
                    parmList.Add(new OracleParameter(":BackOutFlag", OracleDbType.NVarchar2, entity.BackOutFlag, ParameterDirection.Input));
                }
                // The back-out time bounds are inclusive and optional on each side.
                if (entity.BackOutTimeStart != null)
                {
                    strSql += " AND SemiCheck.BackOutTime >= :BackOutTimeStart ";
                    parmList.Add(new OracleParameter(":BackOutTimeStart", OracleDbType.Date, entity.BackOutTimeStart.Value, ParameterDirection.Input));
                }
                if (entity.BackOutTimeEnd != null)
                {
                    strSql += " AND SemiCheck.BackOutTime <= :BackOutTimeEnd ";
                    parmList.Add(new OracleParameter(":BackOutTimeEnd", OracleDbType.Date, entity.BackOutTimeEnd.Value, ParameterDirection.Input));
                }
                // This is a contains match on the back-out user code.
                if (!String.IsNullOrEmpty(entity.BackOutUserCode))
                {
                    strSql += @"  AND instr(SemiCheck.BackOutUserCode,:BackOutUserCode)>0";
                    parmList.Add(new OracleParameter(":BackOutUserCode", OracleDbType.NVarchar2, entity.BackOutUserCode, ParameterDirection.Input));
                }
                // This is a contains match, so a partial barcode returns every semi-check whose
                // barcode contains it.
                if (!String.IsNullOrEmpty(entity.BarCode))
                {
                    strSql += @"  AND instr(SemiCheck.BarCode,:BarCode)>0";
                    parmList.Add(new OracleParameter(":BarCode", OracleDbType.NVarchar2, entity.BarCode, ParameterDirection.Input));
                }

                // The array is built from parmList only after all filters are decided, so it holds
                // exactly the placeholders present in strSql.
                DataSet ds = conn.GetSqlResultToDs(strSql, parmList.ToArray());

                // No matching rows gives null rather than an empty DataSet, so callers must check
                // for null before reading Tables. The check reads Tables[0] directly, which relies
                // on the query result holding at least one table.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    return ds;
                }
                return null;

                #endregion
            }
            catch (Exception ex)
            {
                // The exception propagates to the caller, and the finally block still runs first
                // to close the connection.
                throw ex;
            }
            finally
            {
                //关闭连接
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// 获取半检缺陷
        /// </summary>
        /// <param name="semiCheckID"></param>

        public static DataSet GetSemiCheckDefect(int semiCheckID)
        {
            // Lists the defects recorded for one semi-check, adding the name of the procedure the
            // defect is attributed to through a left join. It returns null when the semi-check has
            // no defects, matching GetSemiCheck.
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                conn.Open();

                #region get param

                List<OracleParameter> parmList = new List<OracleParameter>();
                // The semi-check ID is the only filter. Nothing here scopes by account, so the ID
                // alone decides the rows.
                parmList.Add(new OracleParameter(":semiCheckID", OracleDbType.Int32, semiCheckID, ParameterDirection.Input));

                String strSql = @"select 
                                    TP_PM_SemiCheckDefect.DefectCode,
                                    TP_PM_SemiCheckDefect.DefectName,
                                    TP_PM_SemiCheckDefect.DefectPositionCode,
                                    TP_PM_SemiCheckDefect.DefectPositionName,
                                    TP_PC_Procedure.ProcedureName,
                                    TP_PM_SemiCheckDefect.DefectUserCode
                                    from  TP_PM_SemiCheckDefect 
                                    left join TP_PC_Procedure
                                    on TP_PM_SemiCheckDefect.DefectProcedureID=TP_PC_Procedure.ProcedureID
                                    where TP_PM_SemiCheckDefect.semiCheckID=:semiCheckID
                                    ";
                DataSet ds = conn.GetSqlResultToDs(strSql, parmList.ToArray());

                // An empty defect list yields null, not an empty table.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    return ds;
                }
                return null;

                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //关闭连接
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Returns the staff rows linked to a user through TP_MST_UserStaff. Because it joins to
        /// TP_HR_Staff with a left join, a link with no staff record still yields a row whose staff
        /// columns are null. UJobsID is selected twice, once aliased as SJobsID. Unlike the
        /// semi-check queries, the DataSet is returned as is even when it holds no rows.
        /// </summary>
        public static DataSet GetSemiCheckDefectStaffByUserID(SUserInfo sUserInfo, int userid)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                conn.Open();

                String strSql = @"select 
                             TP_HR_Staff.StaffID,TP_HR_Staff.StaffCode,TP_HR_Staff.StaffName,
                            TP_HR_Staff.StaffStatus,TP_MST_UserStaff.UJobsID as SJobsID,
                            TP_MST_UserStaff.Ujobsid
                            from  TP_MST_UserStaff
                            left join TP_HR_Staff
                            on TP_MST_UserStaff.Staffid=TP_HR_Staff.Staffid
                            where  TP_MST_UserStaff.Userid=:userid
                                    ";

                // The single userid value is the only filter on the link table.
                OracleParameter[] parmList = new OracleParameter[] {new OracleParameter(":userid", OracleDbType.Int32, userid, ParameterDirection.Input)};

                DataSet ds = conn.GetSqlResultToDs(strSql, parmList);

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //关闭连接
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Returns the recyclingflag of the most recent valid (ValueFlag=1) scrap record for a
        /// barcode, or 0 when the barcode has no valid scrap record. The subquery finds the latest
        /// CreateTime among valid rows, and the outer query selects the valid row with that time.
        /// If several valid rows share that time, only the first returned row's flag is read.
        /// </summary>
        public static int GetRecyclingflagByBarcode(string barcode, SUserInfo sUserInfo)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                conn.Open();

                // The same :BarCode placeholder appears in both the outer query and the subquery,
                // while only one parameter is supplied.
                String strSql = @"select recyclingflag from TP_PM_ScrapProduct  where BarCode=:BarCode and CreateTime=(select max(CreateTime)  from TP_PM_ScrapProduct  where BarCode=:BarCode and ValueFlag=1)  and ValueFlag=1";

                OracleParameter[] parmList = new OracleParameter[] { new OracleParameter(":BarCode", OracleDbType.Varchar2, barcode, ParameterDirection.Input) };

                DataSet ds = conn.GetSqlResultToDs(strSql, parmList);

                // A row whose recyclingflag is null would reach Convert.ToInt32 as DBNull, which
                // that conversion does not accept.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    return Convert.ToInt32(ds.Tables[0].Rows[0]["recyclingflag"]);
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //关闭连接
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
        #endregion


        #region 灌胶
        /// <summary>
        /// 获取灌胶日报ById
        /// </summary>
        /// <param name="groutingDailyEntity">灌胶日报对象</param>
        /// <param name="user">当前用户对象</param>
        public static DataSet GetGroutingDaily(GroutingDailyEntity groutingDailyEntity, SUserInfo user)
        {
            // Delegates all filtering for grouting daily reports to the stored procedure
            // PRO_PM_GetGroutingDaily. Every entity field is passed whether or not it is set, and
            // the procedure decides how to treat empty values. GroutingDate is passed as
            // GroutingDateStart and GroutingDateEnd as the end of the range.
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                conn.Open();

                // The inputs are listed first, followed by the rs_result ref cursor output through
                // which the procedure returns its rows. The names carry no leading colon here,
                // unlike the inline SQL parameters.
                OracleParameter[] parmList ={
			        //输入参数
                    new OracleParameter("GroutingDailyID", OracleDbType.Int32, groutingDailyEntity.GroutingDailyID, ParameterDirection.Input),
 				    new OracleParameter("AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input),
				    new OracleParameter("GroutingLineCode", OracleDbType.NVarchar2,groutingDailyEntity.GroutingLineCode, ParameterDirection.Input),
				    new OracleParameter("GroutingLineName", OracleDbType.NVarchar2,groutingDailyEntity.GroutingLineName, ParameterDirection.Input),
                    new OracleParameter("GroutingDateStart", OracleDbType.Date,groutingDailyEntity.GroutingDate, ParameterDirection.Input),
                    new OracleParameter("GroutingDateEnd", OracleDbType.Date,groutingDailyEntity.GroutingDateEnd, ParameterDirection.Input),
                    new OracleParameter("GroutingMouldCode", OracleDbType.NVarchar2,groutingDailyEntity.GroutingMouldCode, ParameterDirection.Input),
				    new OracleParameter("GoodsCode", OracleDbType.NVarchar2,groutingDailyEntity.GoodsCode, ParameterDirection.Input),
                    new OracleParameter("GoodsName", OracleDbType.NVarchar2,groutingDailyEntity.GoodsName, ParameterDirection.Input),
                    new OracleParameter("GroutingFlag", OracleDbType.Int32,groutingDailyEntity.GroutingFlag, ParameterDirection.Input),
				    new OracleParameter("ScrapFlag", OracleDbType.Int32, groutingDailyEntity.ScrapFlag, ParameterDirection.Input),
				    new OracleParameter("GMouldTypeID", OracleDbType.Int32, groutingDailyEntity.GMouldTypeID, ParameterDirection.Input),
        			new OracleParameter("remarks", OracleDbType.NVarchar2, groutingDailyEntity.Remarks, ParameterDirection.Input),
			    
                    new OracleParameter("UserId", OracleDbType.Int32, user.UserID, ParameterDirection.Input),
                    new OracleParameter("PurviewType", OracleDbType.Int32, groutingDailyEntity.Purview, ParameterDirection.Input), 
                    //OUT参数
                    new OracleParameter("rs_result", OracleDbType.RefCursor, ParameterDirection.Output)};

                // The DataSet is returned directly with no empty-result check, so callers get an
                // empty table rather than null.
                DataSet ds = conn.ExecStoredProcedure("PRO_PM_GetGroutingDaily", parmList);

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //关闭连接
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// 根据主表Id获取灌胶日报明细列表
        /// </summary>
        /// <param name="DailyMainId"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static DataSet GetGroutingDailyDetailByMainId(int DailyMainId, SUserInfo user)
        {
            // Fetches the detail rows of one grouting daily report through
            // PRO_PM_GetGDailyDetailByMainId, scoped by the user's AccountID and the report ID.
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                conn.Open();

                // Two inputs are followed by the ref cursor output that carries the detail rows.
                OracleParameter[] parmList ={
			        //输入参数
 				    new OracleParameter("AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input),
                    new OracleParameter("GroutingDailyID", OracleDbType.Int32, DailyMainId, ParameterDirection.Input),
			    
                    new OracleParameter("rs_result", OracleDbType.RefCursor, ParameterDirection.Output)};

                DataSet ds = conn.ExecStoredProcedure("PRO_PM_GetGDailyDetailByMainId", parmList);

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //关闭连接
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Collects every barcode produced under one daily detail row into a single comma-separated
        /// string. Rows "A1" and "A2" build "A1,A2,", and the trailing comma is then cut off to
        /// give "A1,A2". No rows gives an empty string.
        /// </summary>
        public static string GetGroutingProductByDetailId(int DailyDetailId, SUserInfo user)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                conn.Open();

                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append(" select Barcode from TP_PM_GroutingProduct where GroutingDailyDetailID=:GroutingDailyDetailID");
                OracleParameter[] parmList = new OracleParameter[] { new OracleParameter(":GroutingDailyDetailID", OracleDbType.Int32, DailyDetailId, ParameterDirection.Input) };
                DataSet ds = conn.GetSqlResultToDs(stringBuilder.ToString(), parmList);

                StringBuilder stringBuilder2 = new StringBuilder();
                // Only the first column of each row, the selected Barcode, is used, and each value
                // is followed by a comma.
                if (ds.Tables.Count > 0)
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        stringBuilder2.Append(row[0].ToString() + ",");
                    }
                }

                // Length is checked before trimming because Substring with length -1 would throw
                // on an empty builder.
                if (stringBuilder2.Length > 0)
                {
                    return stringBuilder2.ToString().Substring(0, stringBuilder2.Length - 1);
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //关闭连接
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// 获取日报新增时生产线的可用次数
        /// </summary>
        /// <param name="GroutingLineID"></param>
        /// <param name="GroutingDate"></param>
        /// <returns></returns>
        public static int GetCanManyTimes(int GroutingLineID, DateTime GroutingDate)
        {
            // Counts the reports on one production line for the given date whose CanManyTimes is
            // 0. The count is returned as is, so zero means no such report exists for that line
            // and date.
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                conn.Open();

                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("select GroutingdailyId from TP_PM_GroutingDaily");
                // The date is sent as text from DateTime.ToString(), which follows the current
                // culture. That text must fit the to_date mask 'yyyy-MM-dd hh24:mi:ss' for the
                // conversion to succeed. The comparison is exact to the second, so the stored time
                // part must match too.
                stringBuilder.Append(" where Groutingdate = to_date(:GroutingDate,'yyyy-MM-dd hh24:mi:ss')");
                stringBuilder.Append(" and CanManyTimes = 0 and GroutingLineID = :GroutingLineID");
                OracleParameter[] parmList = new OracleParameter[] {
                    new OracleParameter(":GroutingDate", OracleDbType.Varchar2, GroutingDate.ToString(), ParameterDirection.Input),
                    new OracleParameter(":GroutingLineID", OracleDbType.Int32, GroutingLineID, ParameterDirection.Input) };
                DataTable resultDt = conn.GetSqlResultToDt(stringBuilder.ToString(), parmList);

                // A null table is treated the same as no matching reports and yields 0.
                if (resultDt != null)
                {
                    return resultDt.Rows.Count;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //关闭连接
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Calls PRO_PM_GetGDailyDetailLBarCode with a line ID list, an optional date range and the
        /// user's account, and returns whatever rows the procedure's ref cursor yields.
        /// </summary>
        public static DataSet GetGDailyDetailLeftBarCode(string GroutingLineIds, DateTime? GroutingDateStart, DateTime? GroutingDateEnd, SUserInfo user)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                conn.Open();

                // The dates travel to the procedure as strings. A missing bound stays null so the
                // procedure receives null for that side of the range.
                String groutingDateStart = null;
                String groutingDateEnd = null;
                if (GroutingDateStart.HasValue)
                {
                    // ToString on the nullable uses the current culture's date format, so the
                    // procedure's parsing of this text depends on that format.
                    groutingDateStart = GroutingDateStart.ToString();
                }
                if (GroutingDateEnd.HasValue)
                {
                    groutingDateEnd = GroutingDateEnd.ToString();
                }
                // The list argument GroutingLineIds is passed as NVarchar2 under the singular name
                // GroutingLineID, so the procedure receives it as one string.
                OracleParameter[] parmList ={
			        //输入参数
 				    new OracleParameter("GroutingLineID", OracleDbType.NVarchar2, GroutingLineIds, ParameterDirection.Input),
 				    new OracleParameter("GroutingDateStart", OracleDbType.NVarchar2, groutingDateStart, ParameterDirection.Input),
                    new OracleParameter("GroutingDateEnd", OracleDbType.NVarchar2, groutingDateEnd, ParameterDirection.Input),
                    new OracleParameter("AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input),
			    
                    new OracleParameter("rs_result", OracleDbType.RefCursor, ParameterDirection.Output)};

                // The result is returned without an empty check, so callers may receive a DataSet
                // with no rows.
                DataSet ds = conn.ExecStoredProcedure("PRO_PM_GetGDailyDetailLBarCode", parmList);

                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //关闭连接
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
        #endregion


    }
}
