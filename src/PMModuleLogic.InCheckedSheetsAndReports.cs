/*
 * Reads stocktaking sheets and their detail rows, looks up grouting information for one scanned
 * barcode, and builds two production reports, all against Oracle. Each public method creates its
 * own connection from DataManager.ConnectionString through ClsDbFactory, runs a stored procedure
 * or parameterized SQL, and closes the connection in a finally block if it is still open, so no
 * state is shared between calls. The report methods start from a base query, then append one AND
 * clause and one bound parameter for each filter field that is set, and wrap the resulting table
 * in a ServiceResultEntity.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Oracle.DataAccess.Client;
using static Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Service.CommonModuleLogic;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogic
    {

        #region 盘点单管理
        /// <summary>
        /// Returns the stocktaking sheet list from stored procedure PRO_PM_GetInChecked. It is
        /// filtered by the sheet number, name, remarks and date range from entity, and scoped by
        /// the caller's account and user ids. No filtering happens in C#: the entity values go to
        /// the procedure unchanged.
        /// </summary>
        public static DataSet GetAllInChecked(InCheckedEntity entity, SUserInfo sUserInfo)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                conn.Open();
                // The procedure's rows come back through the out_result ref cursor. The other
                // seven parameters are inputs.
                OracleParameter[] orcPm = { 
                    new OracleParameter("in_inCheckedNo", OracleDbType.NVarchar2, entity.InCheckedNo, ParameterDirection.Input),
                    new OracleParameter("in_inCheckedName", OracleDbType.NVarchar2, entity.InCheckedName, ParameterDirection.Input),
                    new OracleParameter("in_remarks", OracleDbType.NVarchar2, entity.Remarks, ParameterDirection.Input),
                    new OracleParameter("in_begindate", OracleDbType.Date, entity.BeginDate, ParameterDirection.Input),
                    new OracleParameter("in_enddate", OracleDbType.Date, entity.EndDate, ParameterDirection.Input),
                    new OracleParameter("out_result", OracleDbType.RefCursor, ParameterDirection.Output),
                    new OracleParameter("in_accountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                    new OracleParameter("in_userID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                };
                // The DataSet built from the call is returned as is. The finally block still runs
                // afterwards and closes the connection.
                DataSet dsPm = conn.ExecStoredProcedure("PRO_PM_GetInChecked", orcPm);
                return dsPm;

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Open can throw before the connection is usable, so Close is called only when the
                // state is actually Open.
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Returns one sheet's detail rows split into three tables by InCheckedFlag, at index 0, 1
        /// and 2, followed by a fourth table named UserTable listing the sheet's users. The table
        /// index is the only thing that tells the three detail tables apart, so keep the order of
        /// the three runs. In the detail rows, SCRAPPRODUCTID is 1 when an audited scrap record
        /// matched and 0 otherwise.
        /// </summary>
        public static DataSet GetAllInCheckedDetail(int inCheckedID)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                conn.Open();
                // Detail rows are enriched through groutingdailydetailid, not barcode. The current
                // procedure columns follow a precedence. An in-production row wins with its
                // procedure name and time. fp is joined only when no in-production row matched,
                // and sp only when neither matched, so sp and fp never both apply. sp gives the
                // goods level type name and audit date, fp gives '生产完成' (production finished) and
                // its create time, and otherwise the columns are empty. spin separately finds a
                // pending or approved level-8 scrap record, and shows the auditor code only when
                // AUDITSTATUS is 1.
                string strSql = @"select 
                                TP_PM_InCheckedDetail.InCheckedID,
                                0 as Sel,
                                TP_PM_InCheckedDetail.BarCode,
                                TP_PM_InCheckedDetail.InCheckedNo,
                                TP_PM_InCheckedDetail.ProductionLineCode,
                                TP_PM_InCheckedDetail.ProductionLineName,
                                TP_PC_Procedure.ProcedureName,
                                decode(TP_PM_InCheckedDetail.ProcedureModel, '1', '计件模型' , '检验模型') as ProcedureModel,
                                decode(TP_PM_InCheckedDetail.DefectFlag, '1', '无缺陷' , '有缺陷') as DefectFlag,
                                TP_PM_InCheckedDetail.IsPublicBody,
                                TP_PM_InCheckedDetail.IsReFire,
                                TP_PM_InCheckedDetail.SpecialRepairFlag,
                                TP_PM_InCheckedDetail.GoodsCode,
                                TP_PM_InCheckedDetail.GoodsName,
                                TP_PM_InCheckedDetail.GroutingDate,
                                TP_PM_InCheckedDetail.GroutingLineCode,
                                TP_PM_InCheckedDetail.GroutingLineName,
                                TP_PM_InCheckedDetail.GroutingMouldCode,
                                TP_PM_InCheckedDetail.GroutingUserCode,
                                TP_PM_InCheckedDetail.GroutingNum,
                                TP_PM_InCheckedDetail.KilnCode,
                                TP_PM_InCheckedDetail.KilnName,
                                TP_PM_InCheckedDetail.KilnCarCode,
                                TP_PM_InCheckedDetail.KilnCarName,
                                decode(TP_PM_InCheckedDetail.InCheckedFlag, '0', '未盘点' , '1','已盘点','盘盈') as InCheckedFlagName,
                                TP_PM_InCheckedDetail.InCheckedFlag,
                                TP_PM_InCheckedDetail.CheckedDate,
                                Tp_mst_user.usercode CheckedUserCode,
                                u.usercode,
                                inpu.usercode cusercode,
                                TP_PM_InCheckedDetail.ProcedureTime,
                                TP_PM_InCheckedDetail.IsReworkFlag,
                                TP_PM_InCheckedDetail.InScrapFlag,
                                decode(sp.SCRAPPRODUCTID, null, 0, 1) SCRAPPRODUCTID,
                                su.usercode susercode,
                                spin.CREATETIME sdatetime,
                                decode(spin.AUDITSTATUS,1, au.usercode , null) ausercode,
                                spin.AUDITDATE adatetime,gt.goodstypename
                                  --,inpp.procedurename currentprocedurename
                                  --,inp.proceduretime currentproceduretime
      ,case when inp.barcode is not null then to_char(inpp.procedurename)             when sp.barcode is not null then to_char(glt.goodsleveltypename)             when fp.barcode is not null then '生产完成' else '' end currentprocedurename -- 当前工序
      ,case when inp.barcode is not null then inp.PROCEDURETIME             when sp.barcode is not null then sp.auditdate             when fp.barcode is not null then fp.createtime else null end currentproceduretime -- 当前工序时间
from TP_PM_InCheckedDetail
                                left join tp_mst_goods g on TP_PM_InCheckedDetail.goodsid = g.goodsid
                                left join tp_mst_goodstype gt on gt.goodstypeid = g.goodstypeid
                                left join TP_PC_Procedure
                                on  TP_PM_InCheckedDetail.ProcedureID=TP_PC_Procedure.ProcedureID
                                left join Tp_mst_user
                                on TP_PM_InCheckedDetail.CheckedUserID=Tp_mst_user.userid
                                left join Tp_mst_user u
                                on TP_PM_InCheckedDetail.UserID=u.userid
                                left join TP_PM_SCRAPPRODUCT spin
                               -- on spin.barcode = TP_PM_InCheckedDetail.BarCode
                                on spin.groutingdailydetailid = TP_PM_InCheckedDetail.groutingdailydetailid
                                and spin.GOODSLEVELTYPEID = 8 and spin.AUDITSTATUS in (0,1)
                                and spin.valueflag = '1' and spin.RECYCLINGFLAG = '0'
                                left join Tp_mst_user su on su.userid = spin.CREATEUSERID
                                left join Tp_mst_user au on au.userid = spin.AUDITOR
                                  LEFT JOIN Tp_Pm_Inproduction inp
                                    --ON inp.barcode = TP_PM_InCheckedDetail.Barcode
                                    ON inp.groutingdailydetailid = TP_PM_InCheckedDetail.groutingdailydetailid  LEFT JOIN tp_pm_finishedproduct fp 
    ON inp.barcode is null and fp.groutingdailydetailid = TP_PM_InCheckedDetail.groutingdailydetailid
  LEFT JOIN  tp_pm_scrapproduct sp 
    ON inp.barcode is null and fp.barcode is null and sp.groutingdailydetailid = TP_PM_InCheckedDetail.groutingdailydetailid
   AND sp.valueflag = '1'
   AND sp.auditstatus = 1
   AND sp.goodsleveltypeid <> 9
   AND sp.RECYCLINGFLAG = '0'
  LEFT JOIN  tp_sys_goodsleveltype glt 
    ON glt.goodsleveltypeid = sp.goodsleveltypeid
LEFT JOIN tp_pc_procedure inpp
                                    ON inpp.procedureid = inp.procedureid
                                left join Tp_mst_user inpu
                                on inp.UserID=inpu.userid
                                where InCheckedID=:InCheckedID and TP_PM_InCheckedDetail.valueflag=1 and TP_PM_InCheckedDetail.InCheckedFlag = :InCheckedFlag
                                ";
                // Element 0 carries the InCheckedFlag value and is overwritten in place below to
                // rerun the same statement, so it must stay first in the array.
                OracleParameter[] sqlPar = { 
                new OracleParameter(":InCheckedFlag", OracleDbType.Int32, 0, ParameterDirection.Input),
                new OracleParameter(":InCheckedID", OracleDbType.Int32, inCheckedID, ParameterDirection.Input)
                       };
                // First run with flag 0 returns rows not yet counted, which the query labels
                // '未盘点'. This call creates the DataSet, so its table becomes index 0 and later
                // tables are added after it.
                DataSet tmpds = conn.GetSqlResultToDs(strSql, sqlPar);

                // Flag 1 returns rows already counted ('已盘点') and becomes table index 1.
                sqlPar[0].Value = 1;
                tmpds.Tables.Add(conn.GetSqlResultToDt(strSql, sqlPar));

                // Flag 2 becomes table index 2. The decode labels any flag other than 0 or 1 as
                // surplus ('盘盈').
                sqlPar[0].Value = 2;
                tmpds.Tables.Add(conn.GetSqlResultToDt(strSql, sqlPar));

                // The user query looks up UserName in tp_mst_user. Because of the left join, a
                // user id with no match keeps its row with UserName null.
                strSql = @"select tp_pm_incheckeduser.InCheckedID,tp_pm_incheckeduser.UserID,tp_pm_incheckeduser.UserCode,
                                        tp_mst_user.UserName     from tp_pm_incheckeduser 
                                    left join tp_mst_user on tp_pm_incheckeduser.userid=tp_mst_user.userid
                                    where tp_pm_incheckeduser.InCheckedID=:InCheckedID";
                OracleParameter[] sqlPar2 = { 
                                                new OracleParameter(":InCheckedID", OracleDbType.Int32, inCheckedID, ParameterDirection.Input) };
                DataTable dt = conn.GetSqlResultToDt(strSql, sqlPar2);
                // The name lets this table be read by name from the returned DataSet, unlike the
                // detail tables, which are read by position.
                dt.TableName = "UserTable";
                tmpds.Tables.Add(dt);
                return tmpds;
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
        }

        /// <summary>
        /// Looks up the grouting record for one scanned barcode in the caller's account. It returns
        /// the trademark name, the outer package code and the procedure name of the barcode's
        /// in-production row. The input is first resolved by the database function
        /// FUN_CMN_GetBarCode together with the account id. Only records with valueflag 1 and
        /// scrapflag 0 that also have a goods row are returned. A barcode with no in-production row
        /// still comes back, with procedurename null.
        /// </summary>
        public static DataSet GetGroutingInfoBybarcode(string barcode, SUserInfo sUserInfo)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                conn.Open();
                // OutOnlyCode takes gdd.outlabelcode when it is not null. Otherwise it joins goods
                // MaterialCode, the account's workcode, the logo TagCode and OnlyCode. Oracle
                // treats null as empty in ||, so a missing logo just drops TagCode. For example,
                // material 'M1', workcode 'W', no logo and only code '007' give 'M1W007'.
                string strSql = @"select
                                gdd.barcode,
                                gdd.GoodsCode,
                                 gdd.UserCode,
                                 gdd.GroutingDate,
                                 gdd.GroutingMouldCode,
                                logo.logoname -- 商标
                                --,g.MaterialCode || logo.TagCode || gdd.OnlyCode OutOnlyCode -- 外包装唯一码
                                ,nvl(gdd.outlabelcode, g.MaterialCode || (select a.workcode from tp_mst_account a where a.accountid = gdd.accountid) || logo.TagCode || gdd.OnlyCode) OutOnlyCode
                                ,tp_pc_procedure.procedurename
                                from TP_PM_GroutingDailyDetail gdd
                                INNER JOIN tp_mst_goods g
                                        ON g.goodsid = gdd.goodsid
                                LEFT JOIN tp_mst_logo logo
                                  ON logo.logoid = gdd.logoid
                                left join TP_PM_InProduction
                                on gdd.barcode=TP_PM_InProduction.barcode
                                left join tp_pc_procedure 
                                on TP_PM_InProduction.procedureid=tp_pc_procedure.procedureid
                                where gdd.barcode=FUN_CMN_GetBarCode(:barcode,null,:accountid) and gdd.valueflag=1 and gdd.scrapflag=0
                                ";
                // Both values feed FUN_CMN_GetBarCode in the where clause; :barcode is bound as
                // Varchar2 and :accountid as Int32.
                OracleParameter[] sqlPar = { 
                new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input),
                new OracleParameter(":accountid", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input)
                       };
                // An unknown, invalid or scrapped barcode gives an empty table rather than an
                // error, so an empty result means not found.
                DataSet tmpds = conn.GetSqlResultToDs(strSql, sqlPar);
                return tmpds;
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
        }

        /// <summary>
        /// Same lookup, filters and columns as GetGroutingInfoBybarcode, except procedurename comes
        /// from the in-production row's Flowprocedureid instead of its ProcedureID.
        /// </summary>
        public static DataSet GetFinishedProductGroutingInfoBybarcode(string barcode, SUserInfo sUserInfo)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                conn.Open();
                string strSql = @"select 
                                gdd.barcode,
                                gdd.GoodsCode,
                                 gdd.UserCode,
                                 gdd.GroutingDate,
                                 gdd.GroutingMouldCode,
                                logo.logoname -- 商标
                                --,g.MaterialCode || logo.TagCode || gdd.OnlyCode OutOnlyCode -- 外包装唯一码
                                ,nvl(gdd.outlabelcode, g.MaterialCode || (select a.workcode from tp_mst_account a where a.accountid = gdd.accountid) || logo.TagCode || gdd.OnlyCode) OutOnlyCode
                                ,tp_pc_procedure.procedurename
                                from TP_PM_GroutingDailyDetail gdd
                                INNER JOIN tp_mst_goods g
                                        ON g.goodsid = gdd.goodsid
                                LEFT JOIN tp_mst_logo logo
                                  ON logo.logoid = gdd.logoid
                                left join TP_PM_InProduction
                                on gdd.barcode=TP_PM_InProduction.barcode
                                left join tp_pc_procedure 
                                on TP_PM_InProduction.Flowprocedureid=tp_pc_procedure.procedureid
                                where gdd.barcode=FUN_CMN_GetBarCode(:barcode,null,:accountid) and gdd.valueflag=1 and gdd.scrapflag=0
                                ";
                // Bound the same way as in GetGroutingInfoBybarcode, so both lookups resolve the
                // scanned text identically.
                OracleParameter[] sqlPar = { 
                new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input),
                new OracleParameter(":accountid", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input)
                       };
                DataSet tmpds = conn.GetSqlResultToDs(strSql, sqlPar);
                return tmpds;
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
        }
        #endregion

        #region 报表统计

        /// <summary>
        /// Builds the in-production report from GetRPT010401SSQL for the caller's account. It
        /// excludes model types 1, 2 and 3, then narrows by whichever filters in se are set. When
        /// nothing matches, it returns a result with Status DataNone and no Data. Otherwise Data
        /// holds one table, and Status keeps whatever value a new ServiceResultEntity starts with.
        /// </summary>
        public static ServiceResultEntity GetPM2108Data(SUserInfo user, RPT010401_SE se)
        {
            IDBConnection conn = null;
            try
            {
                conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
                List<OracleParameter> psList = new List<OracleParameter>();
                // The base SQL ends inside a WHERE clause that already binds :AccountID, so every
                // appended clause starts with AND.
                StringBuilder sbSql = new StringBuilder(GetRPT010401SSQL());

                psList.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));

                // This clause is appended unconditionally, so these model types stay excluded even
                // when se is null.
                sbSql.Append("  and TP_PM_InProduction.modeltype not in (1,2,3) ");

                if (se != null)
                {
                    if (!String.IsNullOrEmpty(se.ProductionLineIDS))
                    {
                        sbSql.Append("  AND instr(','||:ProductionLineIDS||',',','||TP_PM_InProduction.ProductionLineID||',')>0 ");
                        psList.Add(new OracleParameter(":ProductionLineIDS", OracleDbType.NVarchar2, se.ProductionLineIDS, ParameterDirection.Input));
                    }
                    if (!String.IsNullOrEmpty(se.ProcedureIDS))
                    {
                        // Same whole-id list match as the production line filter, applied to
                        // ProcedureID.
                        sbSql.Append("  AND instr(','||:ProcedureIDS||',',','||TP_PM_InProduction.ProcedureID||',')>0 ");
                        psList.Add(new OracleParameter(":ProcedureIDS", OracleDbType.NVarchar2, se.ProcedureIDS, ParameterDirection.Input));
                    }

                    if (se.UpdateTimeStart.HasValue)
                    {
                        // Both bounds are inclusive and compare the full date value, so an end
                        // value at midnight excludes later times on that day.
                        sbSql.Append("  AND TP_PM_InProduction.Proceduretime >= :UpdateTimeStart ");
                        psList.Add(new OracleParameter(":UpdateTimeStart", OracleDbType.Date, se.UpdateTimeStart.Value, ParameterDirection.Input));
                    }
                    if (se.UpdateTimeEnd.HasValue)
                    {
                        sbSql.Append("  AND TP_PM_InProduction.Proceduretime <= :UpdateTimeEnd ");
                        psList.Add(new OracleParameter(":UpdateTimeEnd", OracleDbType.Date, se.UpdateTimeEnd.Value, ParameterDirection.Input));
                    }
                    if (!String.IsNullOrEmpty(se.Barcode))
                    {
                        // This is a substring match, not equality. For example, "123" matches
                        // barcodes "123" and "A1234".
                        sbSql.Append("  AND instr(TP_PM_InProduction.barcode,:barcode)>0 ");
                        psList.Add(new OracleParameter(":barcode", OracleDbType.NVarchar2, se.Barcode, ParameterDirection.Input));
                    }

                    // Keeps only rows with inscrapflag 0, which the query labels '正常' rather than
                    // pending-audit scrap.
                    sbSql.Append("  AND TP_PM_InProduction.inscrapflag=0  ");
                }
                // Sorts by the table's own UpdateTime column, newest first. The output column
                // named UpdateTime carries PROCEDURETIME instead.
                sbSql.Append("  order by TP_PM_InProduction.UpdateTime desc");

                DataTable dt = conn.GetSqlResultToDt(sbSql.ToString(), psList.ToArray());

                ServiceResultEntity result = new ServiceResultEntity();

                // A null table and an empty table are both reported as DataNone, so callers get
                // the same status for both.
                if (dt == null || dt.Rows.Count == 0)
                {
                    result.Status = ServiceResultStatus.DataNone;
                    return result;
                }

                // The single result table is wrapped in a new DataSet so it fits
                // ServiceResultEntity.Data.
                result.Data = new DataSet();
                result.Data.Tables.Add(dt);
                return result;
            }
            catch (Exception ex)
            {

                throw ex;
            }
            finally
            {
                // conn is still null if CreateDBConnection threw, hence the null check before
                // reading its state.
                if (conn != null && conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Returns the base in-production report query, limited to ValueFlag 1 and the :AccountID
        /// account. The caller must bind :AccountID and append further conditions starting with
        /// AND. Every inner join drops a row that lacks a match: the three users (A, B, C), the
        /// procedure, mould type, model type, grouting daily and detail, grouting line detail, or
        /// the account. Goods level and level type are left joins, so those columns may be null.
        /// </summary>
        private static string GetRPT010401SSQL()
        {
            // Each row gets a constant Sel column of 0. Codes are decoded into display text:
            // inscrapflag '1' means pending-audit scrap, CanManyTimes '1' means can, and
            // ProcedureModel '1' means piecework model, else inspection model. ProcedureID is
            // exposed as CompleteProcedureID, and PROCEDURETIME is exposed as UpdateTime.
            string strSQL = "SELECT 0 as Sel,  TP_PM_InProduction.BarCode,   TP_PM_InProduction.GoodsID,TP_PM_InProduction.GoodsCode,   TP_PM_InProduction.GoodsName,   TP_PM_InProduction.Userid,A.USERNAME as UserName,A.USERCode as UserCode,   TP_PM_InProduction.ProductionLineID,   TP_PM_InProduction.ProductionLineCode,   TP_PM_InProduction.ProductionLineName,   TP_PM_InProduction.ModelType,   decode(TP_PM_InProduction.inscrapflag , '1', '待审核的报废品' , '正常') as inscrapflag,   TP_PM_InProduction.IsPublicBody,   TP_PM_InProduction.IsReFire,   decode(TP_PM_InProduction.CanManyTimes, '1', '能' , '不能') as CanManyTimes,   decode(TP_PM_InProduction.ProcedureModel, '1', '计件模型' , '检验模型') as ProcedureModel,   TP_PM_InProduction.GroutingDailyID,   TP_PM_InProduction.GroutingDailyDetailID,   TP_PM_InProduction.GroutingDate,   TP_PM_InProduction.GroutingLineID,   TP_PM_InProduction.GroutingLineCode,   TP_PM_InProduction.GroutingLineName,   TP_PM_InProduction.ProcedureID CompleteProcedureID,   D.ProcedureName as CompleteProcedureName,   TP_PM_InProduction.GMouldTypeID,   TP_MST_GMouldType.GMOULDTYPENAME as GMouldTypeName,   TP_PM_InProduction.GroutingLineDetailID,   TP_PM_InProduction.GroutingMouldCode,   TP_PM_InProduction.SPECIALREPAIRFLAG,   TP_PM_InProduction.GROUTINGUSERCODE,   TP_PM_GroutingDailyDetail.GROUTINGCOUNT,   TP_PM_InProduction.Remarks,   TP_PM_InProduction.GoodsLevelID,TP_MST_GoodsLevel.GOODSLEVELNAME,   TP_PM_InProduction.GoodsLevelTypeID,TP_SYS_GoodsLevelType.GOODSLEVELTYPENAME,   TP_PM_InProduction.AccountID,TP_PM_InProduction.ValueFlag,   TP_PM_InProduction.CreateTime,TP_PM_InProduction.CreateUserID,B.USERNAME as CreateUserName,   TP_PM_InProduction.PROCEDURETIME AS UpdateTime,TP_PM_InProduction.UpdateUserID,C.USERNAME as UpdateUserName,    TP_PM_InProduction.IsReworkFlag FROM TP_PM_InProduction   inner join TP_MST_User A on A.UserID=TP_PM_InProduction.Userid   inner join TP_MST_User B on B.UserID=TP_PM_InProduction.CreateUserID   inner join TP_MST_User C on C.UserID=TP_PM_InProduction.UpdateUserID   inner join TP_PC_Procedure D on D.PROCEDUREID=TP_PM_InProduction.ProcedureID   inner join TP_MST_GMouldType on TP_MST_GMouldType.GMouldTypeID=TP_PM_InProduction.GMouldTypeID   inner join TP_SYS_ProcedureModelType on TP_SYS_ProcedureModelType.ProcedureModelTypeID=TP_PM_InProduction.ModelType   inner join TP_PM_GroutingDaily on TP_PM_GroutingDaily.GroutingDailyID=TP_PM_InProduction.GroutingDailyID   inner join TP_PM_GroutingDailyDetail on TP_PM_GroutingDailyDetail.Groutingdailydetailid=TP_PM_InProduction.GroutingDailyDetailID   inner join TP_PC_GroutingLineDetail on TP_PC_GroutingLineDetail.Groutinglinedetailid=TP_PM_InProduction.GroutingLineDetailID   inner join TP_MST_Account on TP_MST_Account.Accountid=TP_PM_InProduction.Accountid   left join TP_MST_GoodsLevel on TP_MST_GoodsLevel.GoodsLevelID=TP_PM_InProduction.GoodsLevelID   left join TP_SYS_GoodsLevelType on TP_SYS_GoodsLevelType.GoodsLevelTypeID=TP_PM_InProduction.GoodsLevelTypeID   Where 1=1 and  TP_PM_InProduction.ValueFlag = 1   and TP_PM_InProduction.AccountID=:AccountID ";
            return strSQL;
        }

        /// <summary>
        /// Builds a report from GetPM2110SQL for the caller's account. Its filters use columns of
        /// Tp_Pm_Inproductiontrash and TP_PM_SCRAPPRODUCT. The result is wrapped the same way as in
        /// GetPM2108Data, with DataNone when no rows match.
        /// </summary>
        public static ServiceResultEntity GetPM2110Data(SUserInfo user, FPM2110_SE se)
        {
            IDBConnection conn = null;
            try
            {
                conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
                List<OracleParameter> psList = new List<OracleParameter>();
                StringBuilder sbSql = new StringBuilder(GetPM2110SQL());

                // :AccountID is always bound, because the base query uses it whether or not se is
                // given.
                psList.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));

                if (se != null)
                {
                    if (!String.IsNullOrEmpty(se.ProductionLineIDS))
                    {
                        // Whole-id match on a comma-wrapped list, the same as in GetPM2108Data,
                        // applied to the trash table's ProductionLineID.
                        sbSql.Append("  AND instr(','||:ProductionLineIDS||',',','||Tp_Pm_Inproductiontrash.ProductionLineID||',')>0 ");
                        psList.Add(new OracleParameter(":ProductionLineIDS", OracleDbType.NVarchar2, se.ProductionLineIDS, ParameterDirection.Input));
                    }
                    if (!String.IsNullOrEmpty(se.ProcedureIDS))
                    {
                        sbSql.Append("  AND instr(','||:ProcedureIDS||',',','||Tp_Pm_Inproductiontrash.ProcedureID||',')>0 ");
                        psList.Add(new OracleParameter(":ProcedureIDS", OracleDbType.NVarchar2, se.ProcedureIDS, ParameterDirection.Input));
                    }
                    if (se.UpdateTimeStart.HasValue)
                    {
                        // Procedure-time bounds are inclusive and compare the full date value,
                        // including the time of day.
                        sbSql.Append("  AND Tp_Pm_Inproductiontrash.Proceduretime >= :UpdateTimeStart ");
                        psList.Add(new OracleParameter(":UpdateTimeStart", OracleDbType.Date, se.UpdateTimeStart.Value, ParameterDirection.Input));
                    }
                    if (se.UpdateTimeEnd.HasValue)
                    {
                        sbSql.Append("  AND Tp_Pm_Inproductiontrash.Proceduretime <= :UpdateTimeEnd ");
                        psList.Add(new OracleParameter(":UpdateTimeEnd", OracleDbType.Date, se.UpdateTimeEnd.Value, ParameterDirection.Input));
                    }
                    if (se.ScrapDataStart.HasValue)
                    {
                        // trunc drops the time of day from the supplied value. For example, a
                        // start of 14:30 becomes midnight of that date, so the whole start day is
                        // included.
                        sbSql.Append("  AND TP_PM_SCRAPPRODUCT.SCRAPDATE >= trunc(:ScrapDateStart) ");
                        psList.Add(new OracleParameter(":ScrapDateStart", OracleDbType.Date, se.ScrapDataStart.Value, ParameterDirection.Input));
                    }
                    if (se.ScrapDataEnd.HasValue)
                    {
                        // The end value is also cut to midnight, so this bound compares SCRAPDATE
                        // against the start of the given day.
                        sbSql.Append("  AND TP_PM_SCRAPPRODUCT.SCRAPDATE <= trunc(:ScrapDateEnd)");
                        psList.Add(new OracleParameter(":ScrapDateEnd", OracleDbType.Date, se.ScrapDataEnd.Value, ParameterDirection.Input));
                    }
                    if (!String.IsNullOrEmpty(se.Barcode))
                    {
                        // Substring match on the trash table's barcode, the same as the
                        // GetPM2108Data barcode filter.
                        sbSql.Append("  AND instr(Tp_Pm_Inproductiontrash.barcode,:barcode)>0 ");
                        psList.Add(new OracleParameter(":barcode", OracleDbType.NVarchar2, se.Barcode, ParameterDirection.Input));
                    }

                    // Unlike the other filters, this clause has no emptiness check. Whenever se is
                    // given, rows must match GooddLevelTypeID exactly.
                    sbSql.Append("  AND TP_PM_SCRAPPRODUCT.GOODSLEVELTYPEID = :GooddLevelTypeID ");
                    psList.Add(new OracleParameter(":GooddLevelTypeID", OracleDbType.Int32, se.GooddLevelTypeID, ParameterDirection.Input));
                }
                // Newest first by the trash table's UpdateTime.
                sbSql.Append("  order by Tp_Pm_Inproductiontrash.UpdateTime desc");

                DataTable dt = conn.GetSqlResultToDt(sbSql.ToString(), psList.ToArray());

                ServiceResultEntity result = new ServiceResultEntity();

                if (dt == null || dt.Rows.Count == 0)
                {
                    result.Status = ServiceResultStatus.DataNone;
                    return result;
                }

                result.Data = new DataSet();
                result.Data.Tables.Add(dt);
                return result;
            }
            catch (Exception ex)
            {

                throw ex;
            }
            finally
            {
                // Same guard as in GetPM2108Data: conn stays null if creating it threw.
                if (conn != null && conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
        #endregion
    }
}
