/*
 * Checks and lookups for semi-finished product inspection, re-inspection and cancelling a
 * re-inspection; each method opens its own Oracle connection, runs its queries and closes the
 * connection in a finally block. SemiCheckBarcode and ReSemiCheckBarcode read the barcode's
 * TP_PM_InProduction row and turn its scrap, kiln-car and rework flags into negative result codes,
 * or return the inspection ID the client should work on. GetSemiCheckByID then returns that
 * inspection with its defects and responsible staff, and GetSemiCheckPassProcedure returns the
 * procedures recorded for the barcode. CancelSemiCheckBarcode starts from the newest valid
 * TP_PM_SemiCheck row of the user's account and decides whether its re-inspection outcome may be
 * undone. BarcodeAllowCancel limits changes by the age of a record in days, and
 * GetSemiCheckStatusFuntion reports whether the user holds one function right; no method keeps
 * state between calls.
 */
using System;
using System.Linq;

using System.Data;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Oracle.DataAccess.Client;
using static Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;


namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogic
    {
        #region 半成品检验
        /// <summary>
        /// 根据条码判断条码是否是半成品状态
        /// 需要返工返回半检ID
        /// 不合格返回 不合格检验需要先复检，然后返工
        /// </summary>
        public static ServiceResultEntity SemiCheckBarcode(string barcode, SUserInfo sUserInfo)
        {
            // The connection is created before the try block so the finally block can reach it;
            // Close is called only when ConnState reports Open.
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                conn.Open();
                ServiceResultEntity result = new ServiceResultEntity();


                // Only the first returned row is read below, so the checks work on one
                // in-production row per barcode.
                string sql = @"select
                                InScrapFlag,
                                KilnCarID,
                                KilnCarName,
                                IsReworkFlag,
                                SemiCheckID
                                from TP_PM_InProduction
                                where BarCode=:BarCode";
                OracleParameter[] parameters = new OracleParameter[1];
                // This parameter array is reused by the fallback query against
                // TP_PM_InProductionTrash, so both lookups bind the same barcode.
                parameters[0] = new OracleParameter(":BarCode", OracleDbType.NVarchar2, barcode, ParameterDirection.Input);

                DataSet ds = conn.GetSqlResultToDs(sql, parameters);
                // A null DataSet or an empty first table sends the barcode on to the trash-table
                // lookup instead of ending with an error.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    // The checks run in a fixed order and each failure returns at once, so a
                    // barcode that is awaiting scrap approval and also on a kiln car reports -2,
                    // not -3.
                    if (ds.Tables[0].Rows[0]["InScrapFlag"].ToString() == "1")
                    {
                        result.Result = -2;
                        result.Message = "条码[" + barcode + "]已经报损待审批";
                        return result;
                    }

                    // 条码已经在窑车后不允许进行半成品检验
                    if (!string.IsNullOrEmpty(ds.Tables[0].Rows[0]["KilnCarID"].ToString()))
                    {
                        // A DBNull KilnCarID converts to an empty string, so only a filled kiln
                        // car ID blocks the inspection; the kiln car name is put into the message.
                        result.Result = -3;
                        result.Message = "条码[" + barcode + "]已经在窑车[" + ds.Tables[0].Rows[0]["KilnCarName"].ToString() + "]";
                        return result;
                    }

                    // 条码已经半检返修
                    if (ds.Tables[0].Rows[0]["IsReworkFlag"].ToString() == "2")
                    {
                        // Flag value 2 is refused before the value 1 case is tested, so only flags
                        // other than 1 and 2 reach the result 0.
                        result.Result = -4;
                        result.Message = "条码[" + barcode + "]已半检返修";
                        return result;
                    }
                    //返工
                    if (ds.Tables[0].Rows[0]["IsReworkFlag"].ToString() == "1")
                    {
                        // For a rework barcode the result is the existing SemiCheckID, which can
                        // be passed to GetSemiCheckByID to load the earlier inspection;
                        // Convert.ToInt32 throws on DBNull, so a rework row must carry a
                        // SemiCheckID.
                        result.Result = Convert.ToInt32(ds.Tables[0].Rows[0]["SemiCheckID"]);
                        result.Message = "返工";

                    }
                    //不是返工状态时返回0
                    else
                    {
                        result.Result = "0";
                    }
                }
                //在产品中没有时，去查看半检中是否存在
                else
                {
                    // A barcode no longer in production is looked up among removed products that
                    // have GoodsLevelTypeID 13 and a recorded SemiCheckID; the first such row's ID
                    // comes back with the message 不合格, so that inspection can be re-checked before
                    // rework.
                    sql = @"select
                                SemiCheckID
                                from TP_PM_InProductionTrash
                                where BarCode=:BarCode and GoodsLevelTypeID=13 and SemiCheckID is not null";
                    ds = conn.GetSqlResultToDs(sql, parameters);
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        result.Result = Convert.ToInt32(ds.Tables[0].Rows[0]["SemiCheckID"]);
                        result.Message = "不合格";
                    }
                    else
                    {
                        // -1 covers a barcode found in neither table, or found in the trash table
                        // only without level type 13 or without an inspection ID.
                        result.Result = -1;
                        result.Message = "条码[" + barcode + "]不在在产流程";
                    }

                }

                return result;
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
        /// 根据SemiCheckID获取获取半成品信息
        /// </summary>
        public static DataSet GetSemiCheckByID(int semiCheckID)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                conn.Open();

                DataSet ds = new DataSet();
                // Left joins keep the inspection row when its goods, user, logo or rework
                // procedure rows are missing, leaving those name columns null; aliases such as
                // GoodsLevelID as DefectFlagID fix the column names callers read.
                string sql = @"select 
                                    TP_PM_SemiCheck.SemiCheckID,
                                    TP_PM_SemiCheck.Barcode as BarCode,
                                    TP_PM_SemiCheck.Goodsid as GoodsID,
                                    TP_PM_SemiCheck.Goodscode as GoodsCode,
                                    TP_MST_Goods.Goodsname as GoodsName,
                                    TP_PM_SemiCheck.GoodsLevelID as DefectFlagID,
                                    TP_PM_SemiCheck.ReworkProcedureID as ReworkProcedureID,
                                    TP_PM_SemiCheck.ReworkProcedureCode,
                                    TP_PM_SemiCheck.Remarks as Remarks,
                                    TP_PM_SemiCheck.SemiCheckUserID as UserID,
                                    TP_PM_SemiCheck.SemiCheckUserCode as UserCode,
                                    tp_mst_user.UserName as UserName,
                                    TP_PM_SemiCheck.Goodsleveltypeid as GoodsLevelTypeID,
                                    TP_PM_SemiCheck.SpecialRepairflag,  
                                    TP_PM_SemiCheck.GroutingUserCode,
                                    TP_PM_SemiCheck.GroutingMouldCode as MouldCode,
                                    TP_PM_SemiCheck.GroutingNum,
                                    TP_PM_SemiCheck.GroutingDate,
                                    TP_PM_SemiCheck.IsPublicBody,
                                    TP_PM_SemiCheck.logoid,
                                    TP_MST_Logo.logocode,
                                    TP_MST_Logo.logoname,
                                    TP_PM_SemiCheck.SemiCheckType,
                                    TP_PM_SemiCheck.ReworkUserID,
                                    TP_PM_SemiCheck.ReworkUserCode,
                                    TP_PM_SemiCheck.ReSemiCheckUserCode,
                                    tp_pc_procedure.procedurename as ReworkProcedureName,
                                    TP_PM_SemiCheck.ReSemiCheckType,
                                    TP_PM_SemiCheck.CreateTime,
                                    TP_PM_SemiCheck.ReSemiCheckTime,
                                    TP_PM_SemiCheck.SemiCheckTime
                                    from TP_PM_SemiCheck
                                    left join TP_MST_Goods
                                    on TP_PM_SemiCheck.Goodsid=TP_MST_Goods.Goodsid
                                    left join tp_mst_user
                                    on TP_PM_SemiCheck.SemiCheckUserID=tp_mst_user.userid
                                    left join TP_MST_Logo
                                    on TP_PM_SemiCheck.Logoid=TP_MST_Logo.Logoid
                                    left join tp_pc_procedure
                                    on TP_PM_SemiCheck.ReworkProcedureID=tp_pc_procedure.procedureID
                                    where 
                                    TP_PM_SemiCheck.SemiCheckID=:SemiCheckID
                                    ";

                // Defect rows of the inspection; each carries semicheckdefectid, which the
                // responsible-staff rows from sql3 refer back to.
                string sql2 = @"
                                   select 
                                    defect.semicheckdefectid,
                                    defect.semicheckid,
                                    defect.DefectID,
                                    defect.defectcode,
                                    defect.defectname,
                                    defect.defectpositionid,
                                    defect.defectpositioncode,
                                    defect.defectpositionname,
                                    defect.scrapresponflag,
                                    Procedure.Procedurename as DefectProcedureName,
                                    Procedure.Procedurecode as DefectProcedureCode,
                                    defect.defectuserid,
                                    defect.defectusercode,
                                    TP_mst_user.username as defectusername,
                                    defect.remarks,
                                    defect.DefectProcedureID,
                                    defect.DefectProductionDataID
                                    from TP_PM_SemiCheckDefect defect
                                    left join TP_PC_Procedure Procedure 
                                    on defect.defectprocedureid=Procedure.Procedureid
                                    left join TP_mst_user 
                                    on defect.DefectUserID=TP_mst_user.userid
                                    where defect.SemiCheckID =:SemiCheckID";

                // Responsible staff are filtered by SemiCheckID, not by defect, so the rows for
                // every defect of the inspection come back in one table and are told apart by
                // SemiCheckDefectID.
                string sql3 = @"select 
                                   TP_PM_SCDefectResponsible.SemiCheckDefectID,
                                   TP_PM_SCDefectResponsible.Staffid,
                                   TP_HR_Staff.Staffcode as StaffCode,
                                   TP_HR_Staff.Staffname as StaffName,
                                   TP_PM_SCDefectResponsible.Staffstatus as StaffStatus,
                                   TP_PM_SCDefectResponsible.UJobsID,
                                   TP_PM_SCDefectResponsible.SJobsID
                                   from TP_PM_SCDefectResponsible
                                   left join TP_HR_Staff
                                   on TP_PM_SCDefectResponsible.StaffID=TP_HR_Staff.Staffid where TP_PM_SCDefectResponsible.SemiCheckID = :SemiCheckID";
                // One parameter array binds the same inspection ID into all three queries, which
                // run one after another on the one open connection.
                OracleParameter[] parameters = new OracleParameter[1];
                parameters[0] = new OracleParameter(":SemiCheckID", OracleDbType.Int32, semiCheckID, ParameterDirection.Input);
                DataTable dt_semicheck = conn.GetSqlResultToDt(sql, parameters);
                // Naming each table lets callers find it in the DataSet by name as well as by
                // position.
                dt_semicheck.TableName = "TP_PM_SemiCheck";

                DataTable dt_semicheckdefect = conn.GetSqlResultToDt(sql2, parameters);
                dt_semicheckdefect.TableName = "TP_PM_SemiCheckDefect";

                DataTable dt_scdefectresponsible = conn.GetSqlResultToDt(sql3, parameters);
                dt_scdefectresponsible.TableName = "TP_PM_SCDefectResponsible";

                // The order of adding fixes the indexes: 0 is the inspection header, 1 its
                // defects, 2 the responsible staff.
                ds.Tables.Add(dt_semicheck);
                ds.Tables.Add(dt_semicheckdefect);
                ds.Tables.Add(dt_scdefectresponsible);
                return ds;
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
        /// <summary>
        /// 获取产品通过的工序
        /// </summary>
        public static DataSet GetSemiCheckPassProcedure(string barcode)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                conn.Open();

                // Only records with valueflag '1' are kept, and a record with modeltype 5 is kept
                // only when its grouting daily detail has SPECIALREPAIRFLAG '0'; rows come back in
                // ascending ProductionDataID order.
                string sql = @"select 
                                    TP_PM_ProductionDataIn.Barcode as BarCode,
                                    TP_PM_ProductionDataIn.UserID,
                                    TP_PM_ProductionDataIn.UserCode,
                                    TP_PM_ProductionDataIn.UserName,
                                    TP_PM_ProductionDataIn.ProcedureID,
                                    TP_PM_ProductionDataIn.ProcedureCode,
                                    TP_PM_ProductionDataIn.ProcedureName,
                                    TP_PM_ProductionDataIn.ProductionDataID
                                    from TP_PM_ProductionDataIn
                                    --left join TP_PC_Procedure
                                    --on TP_PM_ProductionDataIn.ProcedureID=TP_PC_Procedure.ProcedureID
                                    where TP_PM_ProductionDataIn.BarCode=:BarCode and TP_PM_ProductionDataIn.valueflag = '1'
and (TP_PM_ProductionDataIn.modeltype <> 5 or (exists (select 1 from tp_pm_groutingdailydetail gdd where gdd.groutingdailydetailID=TP_PM_ProductionDataIn.groutingdailydetailID and gdd.SPECIALREPAIRFLAG='0')))
                                    order by TP_PM_ProductionDataIn.ProductionDataID
                                    ";
                OracleParameter[] parameters = new OracleParameter[1];
                parameters[0] = new OracleParameter(":BarCode", OracleDbType.NVarchar2, barcode, ParameterDirection.Input);
                // The DataSet is returned as the query produced it, without checking for rows.
                DataSet ds = conn.GetSqlResultToDs(sql, parameters);

                return ds;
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
        /// 判断操作人是否有半成品检验功能权限
        /// </summary>
        public static int GetSemiCheckStatusFuntion(SUserInfo userInfo)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                conn.Open();

                string sql = "";

                // The join matches a right either to the function's own code or to the '[ALL]'
                // right code, so a user holding '[ALL]' counts as having the function; the filters
                // then keep only function '06200104', and only while its ValueFlag is 1.
                sql = @"SELECT F.Functionlevel,
                              F.FunctionCode,
                              F.FunctionName,
                              F.FullName,
                              F.FunctionFlag,
                              F.FunctionButtonFlag,
                              F.FormName,
                              F.ButtonName
                            FROM TP_MST_UserRight R LEFT OUTER JOIN
                                TP_SYS_Function F ON (R.FunctionCode = F.FunctionCode  OR R.FunctionCode = '[ALL]')
                            WHERE F.ValueFlag = 1 
                                           AND F.FunctionCode NOT LIKE  '0101%'
                                AND F.FunctionCode NOT LIKE  '0102%' and F.FunctionCode='06200104'";
                sql += " AND R.UserID =  " + userInfo.UserID;

                // No bind parameters are passed because the user filter is already written into
                // the statement text.
                DataSet res = conn.GetSqlResultToDs(sql, null);

                // Any matching row gives 1, whether it comes from the function's own right or from
                // '[ALL]'; no row gives 0.
                if (res != null && res.Tables[0].Rows.Count > 0)
                {
                    return 1;
                }
                return 0;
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

        #region 重新半检

        /// <summary>
        /// 根据条码判断条码是否是返工状态
        /// </summary>
        public static ServiceResultEntity ReSemiCheckBarcode(string barcode, SUserInfo sUserInfo)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                conn.Open();
                ServiceResultEntity result = new ServiceResultEntity();


                // Reads the same in-production columns as SemiCheckBarcode, but here only barcodes
                // already in rework may be re-inspected.
                string sql = @"select
                                InScrapFlag,
                                KilnCarID,
                                KilnCarName,
                                IsReworkFlag,
                                SemiCheckID
                                from TP_PM_InProduction
                                where BarCode=:BarCode";
                OracleParameter[] parameters = new OracleParameter[1];
                parameters[0] = new OracleParameter(":BarCode", OracleDbType.NVarchar2, barcode, ParameterDirection.Input);

                DataSet ds = conn.GetSqlResultToDs(sql, parameters);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    // The SemiCheckID is stored first, with DBNull turned into 0, so the rework
                    // case returns it unchanged; each failing branch below replaces it with a
                    // negative code.
                    result.Result = Convert.ToInt32(ds.Tables[0].Rows[0]["SemiCheckID"] == System.DBNull.Value ? 0 : ds.Tables[0].Rows[0]["SemiCheckID"]);

                    if (ds.Tables[0].Rows[0]["InScrapFlag"].ToString() == "1")
                    {
                        // The scrap approval and kiln car checks return at once, in the same order
                        // as in SemiCheckBarcode.
                        result.Result = -2;
                        result.Message = "条码[" + barcode + "]已经报损待审批";
                        return result;
                    }

                    // 条码已经在窑车后不允许进行半成品检验
                    if (!string.IsNullOrEmpty(ds.Tables[0].Rows[0]["KilnCarID"].ToString()))
                    {
                        result.Result = -3;
                        result.Message = "条码[" + barcode + "]已经在窑车[" + ds.Tables[0].Rows[0]["KilnCarName"].ToString() + "]";
                        return result;
                    }
                    // 条码不是返工状态，不能复检
                    if (ds.Tables[0].Rows[0]["IsReworkFlag"].ToString() != "1")
                    {
                        // This last check does not return early, so -4 and its message reach the
                        // final return; any IsReworkFlag other than "1", including an empty one,
                        // is refused.
                        result.Result = -4;
                        result.Message = "条码[" + barcode + "]不是返工状态";
                    }
                }
                //在产品中没有时
                else
                {                 
                        // -1 here means only that the barcode is missing from TP_PM_InProduction;
                        // unlike SemiCheckBarcode, the trash table is not searched.
                        result.Result = -1;
                        result.Message = "条码[" + barcode + "]不在在产流程";                 
                }
                return result;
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

        #endregion 重新半检

        /// <summary>
        /// 根据条码判断条码是否是半成品状态
        /// 并检查复检、返工是否需要撤销
        /// </summary>
        public static ServiceResultEntity CancelSemiCheckBarcode(string barcode, SUserInfo sUserInfo)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                conn.Open();
                ServiceResultEntity result = new ServiceResultEntity();

                // Only valid inspections of the user's account are read, newest SemiCheckID first,
                // so row 0 is the latest inspection that the undo would act on.
                string sql = @"select SemiCheckID,ReSemiCheckType,ProcedureID,productiondataid from TP_PM_SemiCheck where barcode=:barcode and ValueFlag='1' and accountid=:accountid order by SemiCheckID desc";
                OracleParameter[] parameters = new OracleParameter[] { 
                                                                    new OracleParameter(":barcode", OracleDbType.NVarchar2, barcode, ParameterDirection.Input),
                                                                    new OracleParameter(":accountid", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input)
                                                        };
                // Holds the production record ID stored with that inspection; in the passed
                // re-inspection case it is compared with the barcode's current production record
                // ID.
                int? befprodDataID = null;
                DataSet ds = conn.GetSqlResultToDs(sql, parameters);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    befprodDataID = Convert.ToInt32(ds.Tables[0].Rows[0]["productiondataid"]);
                    //1	复检合格
                    if (ds.Tables[0].Rows[0]["ReSemiCheckType"].ToString() == "1")
                    {
                        // For a passed re-inspection the result starts as the SemiCheckID and is
                        // replaced by a negative code if a check below fails.
                        result.Result = Convert.ToInt32(ds.Tables[0].Rows[0]["SemiCheckID"]);
                        // In this branch the type is known to be 1, so the name of type 1 is read
                        // for the message; if that row is missing, the fixed text 合格(返) is used
                        // instead.
                        sql = @"select ReSemiCheckTypeName from TP_SYS_ReSemiCheckType where ReSemiCheckTypeID=" + ds.Tables[0].Rows[0]["ReSemiCheckType"];
                        DataSet dsRType = conn.GetSqlResultToDs(sql, null);
                        if (dsRType != null && dsRType.Tables[0].Rows.Count > 0)
                        {
                            result.Message = dsRType.Tables[0].Rows[0]["ReSemiCheckTypeName"].ToString();
                        }
                        else
                        {
                            result.Message = "合格(返)";
                        }
                        parameters = new OracleParameter[] { 
                                                           new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input)
                                                       };
                        // Reads the barcode's current in-production row to decide whether the
                        // passed re-inspection can still be undone.
                        sql = @"
                            select InScrapFlag,
                                    KilnCarID,
                                    KilnCarName,
                                    IsReworkFlag,
                                    SemiCheckID,ProcedureID,productiondataid from TP_PM_InProduction where barcode=:barcode
                            ";
                        ds = conn.GetSqlResultToDs(sql, parameters);
                        if (ds != null && ds.Tables[0].Rows.Count > 0)
                        {
                            if (ds.Tables[0].Rows[0]["InScrapFlag"].ToString() == "1")
                            {
                                // These checks do not return, so the code and message left at the
                                // end come from the last of them that applied.
                                result.Result = -3;
                                result.Message = "条码[" + barcode + "]已经报损待审批";
                            }

                            // 条码已经在窑车后不允许进行复检
                            if (!string.IsNullOrEmpty(ds.Tables[0].Rows[0]["KilnCarID"].ToString()))
                            {
                                result.Result = -4;
                                result.Message = "条码[" + barcode + "]已经在窑车[" + ds.Tables[0].Rows[0]["KilnCarName"].ToString() + "]";
                            }
                            // 条码不是返工状态，不能复检
                            if (ds.Tables[0].Rows[0]["IsReworkFlag"].ToString() != "0")
                            {
                                // Only IsReworkFlag "0" lets the undo go ahead; any other value,
                                // including an empty one, sets -5.
                                result.Result = -5;
                                result.Message = "条码[" + barcode + "]不是返工状态";
                            }

                            // The undo is refused with -6 when the current production record ID
                            // differs from the one stored with the inspection; for example, stored
                            // 500 and current 512 means further procedures were recorded, as the
                            // message states.
                            int curprodDataID = Convert.ToInt32(ds.Tables[0].Rows[0]["productiondataid"]);
                            if (curprodDataID != befprodDataID)
                            {
                                result.Result = -6;
                                result.Message = "条码[" + barcode + "]已经经过半检时完成的工序，不允许撤销";
                            }
                        }
                        else
                        {
                            // -7 covers a barcode whose inspection exists but which has no
                            // TP_PM_InProduction row.
                            result.Result = -7;
                            result.Message = "条码[" + barcode + "]不在在产流程";
                        }
                    }
                    //2	复检后不合格
                    else if (ds.Tables[0].Rows[0]["ReSemiCheckType"].ToString() == "2")
                    {
                        // Failed re-inspection: the result starts as the SemiCheckID, and the
                        // message is the name of type 2, or the fixed text 不合格(返) when that row is
                        // missing.
                        result.Result = Convert.ToInt32(ds.Tables[0].Rows[0]["SemiCheckID"]);
                        sql = @"select ReSemiCheckTypeName from TP_SYS_ReSemiCheckType where ReSemiCheckTypeID=" + ds.Tables[0].Rows[0]["ReSemiCheckType"];
                        DataSet dsRType = conn.GetSqlResultToDs(sql, null);
                        if (dsRType != null && dsRType.Tables[0].Rows.Count > 0)
                        {
                            result.Message = dsRType.Tables[0].Rows[0]["ReSemiCheckTypeName"].ToString();
                        }
                        else
                        {
                            result.Message = "不合格(返)";
                        }

                        //撤销半成品检验此次回用报损的产品需要返回
                        sql = "select recyclingflag from TP_PM_ScrapProduct  where BarCode=:BarCode and CreateTime=(select max(CreateTime)  from TP_PM_ScrapProduct  where BarCode=:BarCode and ValueFlag=1)  and ValueFlag=1";
                        parameters = new OracleParameter[] { 
                                                                    new OracleParameter(":BarCode", OracleDbType.NVarchar2, barcode, ParameterDirection.Input)
                                                        };
                        DataSet dsScrap = conn.GetSqlResultToDs(sql, parameters);
                        if (dsScrap != null && dsScrap.Tables[0].Rows.Count>0)
                        {
                            // Convert.ToInt32 needs a filled recyclingflag; when several records
                            // share the latest CreateTime, only the first one returned is checked.
                            if (Convert.ToInt32(dsScrap.Tables[0].Rows[0]["recyclingflag"]) > 0)
                            {
                                result.Result = -9;
                                result.Message = "此产品已经回收，不能撤销";
                                return result;
                            }
                        }

                        // 检查条码是否在能够进行删除操作（区分复检不合格和毛胚检验时的直接不合格）
                        sql = @"
                            select 1 from TP_PM_InProductionTrash where barcode=:barcode and GoodsLevelTypeID=14 and SemiCheckID is not null
                            ";
                        // A failed re-inspection has to have left a TP_PM_InProductionTrash row
                        // with GoodsLevelTypeID 14 and a SemiCheckID, a different level type from
                        // the 13 that SemiCheckBarcode looks for; with no such row the result
                        // becomes -8.
                        parameters = new OracleParameter[] { 
                                                           new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input)
                                                       };
                        ds = conn.GetSqlResultToDs(sql, parameters);
                        // A null DataSet skips this check and keeps the SemiCheckID result.
                        if (ds != null && ds.Tables[0].Rows.Count == 0)
                        {
                            result.Result = -8;
                            result.Message = "条码[" + barcode + "]不在在产回收站中";
                        }
                    }
                    //0 未复检
                    else if (ds.Tables[0].Rows[0]["ReSemiCheckType"].ToString() == "0")
                    {
                        // Type 0 is refused with -2; a type outside 0, 1 and 2 leaves Result and
                        // Message as the new ServiceResultEntity was created.
                        result.Result = -2;
                        result.Message = "条码[" + barcode + "]没有复检不允许撤销";
                    }
                }
                else
                {
                    // -1 means the user's account has no valid inspection for the barcode.
                    result.Result = -1;
                    result.Message = "条码[" + barcode + "]没有半成品检验";
                }

                return result;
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
        /// 设置是否允许今天修改小于时间段的半检信息
        /// </summary>
        ///  <param name="days">指定天数（值大于0）</param>
        public static ServiceResultEntity BarcodeAllowCancel(DateTime orgTime, int days, string settingCode, SUserInfo sUserInfo)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                conn.Open();
                ServiceResultEntity result = new ServiceResultEntity();
                // Both times are cut to midnight, so the comparison counts whole calendar days and
                // ignores the time of day.
                orgTime = orgTime.Date;
                DateTime currentTime = DateTime.Now.Date;

                string sql = @"SELECT sst.settingvalue
  FROM tp_mst_systemsetting sst
 WHERE sst.accountid = :accountid
   AND sst.settingcode = :settingcode";
                OracleParameter[] parameters = new OracleParameter[] { 
                                                                    new OracleParameter(":accountid", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                                                                    new OracleParameter(":settingcode", OracleDbType.NVarchar2, settingCode, ParameterDirection.Input)
                                                        };
                // The setting stored for the account and setting code decides the day limit
                // whenever it parses as an integer.
                string str = conn.GetSqlResultToStr(sql, parameters);

                int day = 0;
                // A missing or non-numeric setting value fails TryParse and keeps the caller's
                // days argument.
                if (int.TryParse(str, out day))
                {
                    days = day;
                }
                // Zero days means no limit, so the change is allowed at once with Result 1 and no
                // message.
                if (days == 0)
                {
                    result.Result = 1;
                    return result;
                }
                // A record may be changed while its date is later than today minus days; with days
                // 3 and today D, a record from D-2 passes and one from D-3 is refused.
                if (orgTime > currentTime.AddDays(-days))
                {
                    // Result 1 on its own means allowed; no message is set.
                    result.Result = 1;
                }
                else
                {
                    // Each message gives the record date, the day count and the last day changes
                    // were allowed, which is orgTime plus days minus 1; for a record from D-3 with
                    // days 3 that day is D-1.
                    result.Result = -1;

                    //允许修改的信息类型不一样，给出不同的提示信息
                    if (settingCode.Equals(SettingType.SemiCheckUpdateDays.ToString()))
                    {
                        // Each setting code picks its own message template and passes the same
                        // three arguments; a code that matches none leaves Message unset while
                        // Result stays -1.
                        result.Message = string.Format(Messages.MSG_S_PM_002, orgTime.ToString("yyyy-MM-dd"), days.ToString(), orgTime.AddDays(days - 1).ToString("yyyy-MM-dd"));
                    }
                    else if (settingCode.Equals(SettingType.SemiCheckCancelUpdateDays.ToString()))
                    {
                        result.Message = string.Format(Messages.MSG_S_PM_003, orgTime.ToString("yyyy-MM-dd"), days.ToString(), orgTime.AddDays(days - 1).ToString("yyyy-MM-dd"));
                    }
                    else if (settingCode.Equals(SettingType.SpecialRepairUpdateDays.ToString()))
                    {
                        result.Message = string.Format(Messages.MSG_S_PM_004, orgTime.ToString("yyyy-MM-dd"), days.ToString(), orgTime.AddDays(days - 1).ToString("yyyy-MM-dd"));
                    }
                    else if (settingCode.Equals(SettingType.SpecialRepairCancelUpdateDays.ToString()))
                    {
                        result.Message = string.Format(Messages.MSG_S_PM_005, orgTime.ToString("yyyy-MM-dd"), days.ToString(), orgTime.AddDays(days - 1).ToString("yyyy-MM-dd"));
                    }
                    else if (settingCode.Equals(SettingType.ReSemiCheckUpdateDays.ToString()))
                    {
                        result.Message = string.Format(Messages.MSG_S_PM_006, orgTime.ToString("yyyy-MM-dd"), days.ToString(), orgTime.AddDays(days - 1).ToString("yyyy-MM-dd"));
                    }
                    else if (settingCode.Equals(SettingType.ReSemiCheckCancelUpdateDays.ToString()))
                    {
                        result.Message = string.Format(Messages.MSG_S_PM_007, orgTime.ToString("yyyy-MM-dd"), days.ToString(), orgTime.AddDays(days - 1).ToString("yyyy-MM-dd"));
                    }
                    else if (settingCode.Equals(SettingType.ScrapUpdateDays.ToString()))
                    {
                        result.Message = string.Format(Messages.MSG_S_PM_008, orgTime.ToString("yyyy-MM-dd"), days.ToString(), orgTime.AddDays(days - 1).ToString("yyyy-MM-dd"));
                    }
                    else if (settingCode.Equals(SettingType.ScrapCancelUpdateDays.ToString()))
                    {
                        result.Message = string.Format(Messages.MSG_S_PM_009, orgTime.ToString("yyyy-MM-dd"), days.ToString(), orgTime.AddDays(days - 1).ToString("yyyy-MM-dd"));
                    }
                    else if (settingCode.Equals(((int)SettingType.DeliverLimitCycle).ToString()))
                    {
                        // This branch compares settingCode with the enum's numeric value as text,
                        // while the branches above compare it with the enum's name.
                        result.Message = string.Format(Messages.MSG_PM_DeliverLimitCycle, orgTime.ToString("yyyy-MM-dd"), days.ToString(), orgTime.AddDays(days - 1).ToString("yyyy-MM-dd"));
                    }
                }

                return result;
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
    }
}
