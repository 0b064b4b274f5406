/*
 * Moves work-in-process barcodes between a trash table, a temporary holding table and the live
 * in-production tables, inside Oracle transactions. SaveClearInproductionTrash and
 * SaveClearAllInproductionTrash copy rows from TP_PM_InProductionTrash into tp_pm_inproduction_tmp
 * with trashflag 1 and the deleting user, then delete the trash rows and the barcode's
 * tp_pm_productiondatain rows. The per-barcode methods loop over a comma list, while the "All"
 * methods pick barcodes with a subquery from a Get...Data helper plus optional filters.
 * SaveClearInproductionTmp and SaveClearAllInproductionTmp simply delete temporary rows, and
 * ResetBarCode moves one barcode back, choosing its target table by trashflag and restoring its
 * production data rows. Each public method sums affected row counts, commits a non-zero total,
 * rolls back a zero total, and rolls back and rethrows on any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using System.Data;
using Oracle.DataAccess.Client;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogicDAL
    {
        /// <summary>
        /// 保存移出生产
        /// </summary>
        /// <param name="barcodes">条码</param>
        /// <param name="user">用户</param>
        /// <returns></returns>
        public static int SaveClearInproductionTrash(string barcodes, SUserInfo user)
        {
            // The returned value is the total of rows affected by every statement for all
            // barcodes, not a count of barcodes, and it also decides between commit and rollback
            // below.
            int result = 0;
            // Created before the try so that the catch and finally blocks can roll it back and
            // disconnect it; an exception thrown here propagates directly, outside the catch.
            IDBTransaction transaction = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {

                string sql = "";
                // barcodes is a comma-separated list such as "A1,B2", and each piece is used as
                // is, with no trimming, so " B2" with a leading space is a different value. An
                // empty piece, as from "A1,", matches no row. A null argument throws inside the
                // try and takes the rollback path.
                string[] barcode = barcodes.Split(',');
                OracleParameter[] parameter = null;
                OracleParameter[] insertParameter = null;

                for (int i = 0; i < barcode.Length; i++)
                {
                    // Holds only :barcode for the two delete statements; a fresh array is built on
                    // every pass so each barcode gets its own parameter objects.
                    parameter = new OracleParameter[] {
                        new OracleParameter(":barcode", OracleDbType.NVarchar2, barcode[i], ParameterDirection.Input)
                    };
                    // Listed in the order their placeholders appear in the insert text:
                    // :DeletedUserID and :DeletedUserCode in the select list, then :barcode in the
                    // where clause. Keep the array aligned with the SQL if either changes.
                    insertParameter = new OracleParameter[] {
                        new OracleParameter(":DeletedUserID", OracleDbType.Int32, user.UserID, ParameterDirection.Input),
                        new OracleParameter(":DeletedUserCode", OracleDbType.NVarchar2, user.UserCode, ParameterDirection.Input),
                        new OracleParameter(":barcode", OracleDbType.NVarchar2, barcode[i], ParameterDirection.Input)
                    };
                    // Copies the barcode's trash row into the temporary table column for column,
                    // adding literal 1 for trashflag, sysdate for Deletedtime and the current user
                    // for DELETEDUSERID and DELETEDUSERCODE. That trashflag of 1 is what
                    // ResetBarCode later reads to send the row back to tp_pm_inproductiontrash
                    // instead of tp_pm_inproduction.
                    sql = @"insert into tp_pm_inproduction_tmp
                            (
                                BARCODE,
                                PRODUCTIONLINEID,
                                PRODUCTIONLINECODE,
                                PRODUCTIONLINENAME,
                                PROCEDUREMODEL,
                                MODELTYPE,
                                REWORKPROCEDUREID,
                                ISPUBLICBODY,
                                GOODSID,
                                GOODSCODE,
                                GOODSNAME,
                                USERID,
                                GROUTINGDAILYID,
                                GROUTINGDAILYDETAILID,
                                GROUTINGDATE,
                                GROUTINGLINEID,
                                GROUTINGLINECODE,
                                GROUTINGLINENAME,
                                GMOULDTYPEID,
                                CANMANYTIMES,
                                GROUTINGLINEDETAILID,
                                GROUTINGMOULDCODE,
                                MOULDCODE,
                                REMARKS,
                                ACCOUNTID,
                                VALUEFLAG,
                                CREATETIME,
                                CREATEUSERID,
                                UPDATETIME,
                                UPDATEUSERID,
                                OPTIMESTAMP,
                                ISREFIRE,
                                GOODSLEVELID,
                                GOODSLEVELTYPEID,
                                DEFECTFLAG,
                                GROUTINGUSERID,
                                GROUTINGUSERCODE,
                                GROUTINGNUM,
                                KILNID,
                                KILNCODE,
                                KILNNAME,
                                KILNCARID,
                                KILNCARCODE,
                                KILNCARNAME,
                                KILNCARBATCHNO,
                                KILNCARPOSITION,
                                SPECIALREPAIRFLAG,
                                FLOWPROCEDUREID,
                                FLOWPROCEDURETIME,
                                PROCEDUREID,
                                PROCEDURETIME,
                                PRODUCTIONDATAID,
                                trashflag,
                                Deletedtime,
                                logoid,
                                IsReworkFlag,
                                SemiCheckID,
                                DELETEDUSERID,
                                DELETEDUSERCODE
                            )
                                select
                             BARCODE, PRODUCTIONLINEID, PRODUCTIONLINECODE, PRODUCTIONLINENAME, 
                                                    PROCEDUREMODEL, MODELTYPE, REWORKPROCEDUREID, 
                                                    ISPUBLICBODY, GOODSID, GOODSCODE, GOODSNAME, 
                                                    USERID, GROUTINGDAILYID, GROUTINGDAILYDETAILID, GROUTINGDATE, 
                                                    GROUTINGLINEID, GROUTINGLINECODE, GROUTINGLINENAME, GMOULDTYPEID, 
                                                    CANMANYTIMES, GROUTINGLINEDETAILID, GROUTINGMOULDCODE, MOULDCODE, 
                                                    REMARKS, ACCOUNTID, VALUEFLAG, CREATETIME, 
                                                    CREATEUSERID, UPDATETIME, UPDATEUSERID,optimestamp,
                                                    ISREFIRE, GOODSLEVELID, GOODSLEVELTYPEID, DEFECTFLAG, 
                                                     GROUTINGUSERID, GROUTINGUSERCODE, GROUTINGNUM, 
                                                    KILNID, KILNCODE, KILNNAME, KILNCARID, 
                                                    KILNCARCODE, KILNCARNAME, KILNCARBATCHNO, KILNCARPOSITION,SpecialRepairFlag,FlowProcedureID
                                                    ,FlowProcedureTime,ProcedureID,ProcedureTime,ProductionDataID,1,sysdate,logoid,IsReworkFlag,SemiCheckID,:DeletedUserID,:DeletedUserCode from TP_PM_InProductionTrash  p where p.barcode = :barcode";

                    // The copy must run before the delete below, because it reads the very
                    // TP_PM_InProductionTrash row that the delete removes. Swapping the two would
                    // insert nothing while still deleting the data.
                    result += transaction.ExecuteNonQuery(sql, insertParameter);

                    sql = @"delete from TP_PM_InProductionTrash  p where p.barcode =:barcode";
                    result += transaction.ExecuteNonQuery(sql, parameter);

                    sql = @"delete from tp_pm_productiondatain p where p.barcode =:barcode";
                    // Drops every tp_pm_productiondatain row for the barcode; ResetBarCode
                    // rebuilds these from tp_pm_productiondata when the barcode is brought back.
                    result += transaction.ExecuteNonQuery(sql, parameter);
                }

                // A zero total means no statement touched a row for any barcode, so the
                // transaction is rolled back. Example: for "A1,B2", where A1 has one trash row and
                // two productiondatain rows and B2 has none, result is 1 + 1 + 2 + 0 + 0 + 0 = 4,
                // and the partial match is committed.
                if (result == 0)
                {
                    transaction.Rollback();
                    transaction.Disconnect();
                }
                else
                {
                    transaction.Commit();
                    transaction.Disconnect();
                }
            }
            catch (System.Exception ex)
            {
                // Rolls back only while the connection still reports Open, then rethrows. Commit
                // happens only after the whole loop, so no change made for an earlier barcode is
                // kept when a later one fails.
                if (transaction.ConnState == ConnectionState.Open)
                {
                    transaction.Rollback();
                    transaction.Disconnect();
                }

                throw ex;
            }
            finally
            {
                // Runs on every path, including the normal ones that already disconnected, so it
                // disconnects only if the connection still reports Open.
                if (transaction.ConnState == ConnectionState.Open)
                    transaction.Disconnect();
            }

            return result;
        }

        /// <summary>
        /// 保存全部移出生产
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static int SaveClearAllInproductionTrash(SUserInfo user, FPM2110_SE se)
        {
            // As in the per-barcode version, result totals the affected rows of all three
            // statements; here the barcodes come from a subquery instead of a caller-supplied
            // list.
            int result = 0;
            IDBTransaction transaction = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                // Collects the bind values of the optional filters. The list is passed unchanged
                // to both delete statements, which embed the same subquery text, while the insert
                // gets a longer list with the user values in front.
                List<OracleParameter> ParametersList = new List<OracleParameter>();
                // Starts from the base barcode query for the caller's account: ValueFlag = 1 trash
                // rows, left-joined to scrap records. Each active filter below appends an AND
                // clause and adds its parameter in the same order. When se is null, no filter is
                // added and every active trash row of the account is moved.
                StringBuilder str = new StringBuilder(GetClearInproductionTrashData(user.AccountID));
                if (se != null)
                {
                    if (!string.IsNullOrEmpty(se.ProductionLineIDS))
                    {
                        str.Append(" " + " AND instr(','||:ProductionLineIDS||',',','||TP_PM_InProductionTrash.ProductionLineID||',')>0 ");
                        ParametersList.Add(new OracleParameter(":ProductionLineIDS", OracleDbType.NVarchar2, se.ProductionLineIDS, ParameterDirection.Input));
                    }
                    if (!string.IsNullOrEmpty(se.ProcedureIDS))
                    {
                        // The same comma-wrapped whole-ID match, applied to ProcedureID against
                        // the ProcedureIDS list.
                        str.Append(" " + " AND instr(','||:ProcedureIDS||',',','||TP_PM_InProductionTrash.ProcedureID||',')>0 ");
                        ParametersList.Add(new OracleParameter(":ProcedureIDS", OracleDbType.NVarchar2, se.ProcedureIDS, ParameterDirection.Input));
                    }
                    if (se.UpdateTimeStart != null)
                    {
                        // Both procedure time bounds are inclusive and compare the full value,
                        // time of day included, with no truncation.
                        str.Append(" " + " AND TP_PM_InProductionTrash.Proceduretime >= :UpdateTimeStart ");
                        ParametersList.Add(new OracleParameter(":UpdateTimeStart", OracleDbType.Date, se.UpdateTimeStart.Value, ParameterDirection.Input));
                    }
                    if (se.UpdateTimeEnd != null)
                    {
                        str.Append(" " + " AND TP_PM_InProductionTrash.Proceduretime <= :UpdateTimeEnd ");
                        ParametersList.Add(new OracleParameter(":UpdateTimeEnd", OracleDbType.Date, se.UpdateTimeEnd.Value, ParameterDirection.Input));
                    }
                    //报废起始
                    if (se.ScrapDataStart != null)
                    {
                        // trunc strips the time from the supplied start, so the bound is midnight
                        // of that day; a start given in mid-afternoon still includes scrap records
                        // from the morning of the same day.
                        str.Append(" " + " AND TP_PM_SCRAPPRODUCT.SCRAPDATE >= trunc(:ScrapDateStart) ");
                        ParametersList.Add(new OracleParameter(":ScrapDateStart", OracleDbType.Date, se.ScrapDataStart.Value, ParameterDirection.Input));
                    }
                    //报废截止
                    if (se.ScrapDataEnd != null)
                    {
                        // The end is truncated as well, so it compares against midnight at the
                        // start of the end day; a SCRAPDATE carrying a time later that day lies
                        // above the bound and is not selected.
                        str.Append(" " + " AND TP_PM_SCRAPPRODUCT.SCRAPDATE <= trunc(:ScrapDateEnd)");
                        ParametersList.Add(new OracleParameter(":ScrapDateEnd", OracleDbType.Date, se.ScrapDataEnd.Value, ParameterDirection.Input));
                    }

                    // Whenever se is given, this level-type filter is added even if no other
                    // filter is. SCRAPPRODUCT is left-joined, so a trash barcode with no scrap
                    // record has NULL here, the comparison is not true, and the barcode is left
                    // out; the two scrap date filters narrow the set the same way.
                    str.Append(" " + " AND TP_PM_SCRAPPRODUCT.GOODSLEVELTYPEID = :GooddLevelTypeID ");
                    ParametersList.Add(new OracleParameter(":GooddLevelTypeID", OracleDbType.Int32, se.GooddLevelTypeID, ParameterDirection.Input));
                }
                // The user values come first because :DeletedUserID and :DeletedUserCode appear in
                // the select list ahead of the IN subquery that holds the filter placeholders. The
                // filter values follow in the order they were appended.
                List<OracleParameter> insertParametersList = new List<OracleParameter>();
                insertParametersList.Add(new OracleParameter(":DeletedUserID", OracleDbType.Int32, user.UserID, ParameterDirection.Input));
                insertParametersList.Add(new OracleParameter(":DeletedUserCode", OracleDbType.NVarchar2, user.UserCode, ParameterDirection.Input));
                insertParametersList.AddRange(ParametersList);
                // Performs the same column-for-column copy as the per-barcode method (trashflag 1,
                // Deletedtime sysdate, deleting user), but for every trash row whose barcode the
                // subquery returns. IN tests membership, so a barcode listed several times by the
                // join is still copied once per trash row, not once per scrap record.
                string sqlInsert = @"insert into tp_pm_inproduction_tmp
                                    (
                                    BARCODE,
                                    PRODUCTIONLINEID,
                                    PRODUCTIONLINECODE,
                                    PRODUCTIONLINENAME,
                                    PROCEDUREMODEL,
                                    MODELTYPE,
                                    REWORKPROCEDUREID,
                                    ISPUBLICBODY,
                                    GOODSID,
                                    GOODSCODE,
                                    GOODSNAME,
                                    USERID,
                                    GROUTINGDAILYID,
                                    GROUTINGDAILYDETAILID,
                                    GROUTINGDATE,
                                    GROUTINGLINEID,
                                    GROUTINGLINECODE,
                                    GROUTINGLINENAME,
                                    GMOULDTYPEID,
                                    CANMANYTIMES,
                                    GROUTINGLINEDETAILID,
                                    GROUTINGMOULDCODE,
                                    MOULDCODE,
                                    REMARKS,
                                    ACCOUNTID,
                                    VALUEFLAG,
                                    CREATETIME,
                                    CREATEUSERID,
                                    UPDATETIME,
                                    UPDATEUSERID,
                                    OPTIMESTAMP,
                                    ISREFIRE,
                                    GOODSLEVELID,
                                    GOODSLEVELTYPEID,
                                    DEFECTFLAG,
                                    GROUTINGUSERID,
                                    GROUTINGUSERCODE,
                                    GROUTINGNUM,
                                    KILNID,
                                    KILNCODE,
                                    KILNNAME,
                                    KILNCARID,
                                    KILNCARCODE,
                                    KILNCARNAME,
                                    KILNCARBATCHNO,
                                    KILNCARPOSITION,
                                    SPECIALREPAIRFLAG,
                                    FLOWPROCEDUREID,
                                    FLOWPROCEDURETIME,
                                    PROCEDUREID,
                                    PROCEDURETIME,
                                    PRODUCTIONDATAID,
                                    trashflag,
                                    Deletedtime,
                                    logoid,
                                    IsReworkFlag,
                                    SemiCheckID,
                                    DELETEDUSERID,
                                    DELETEDUSERCODE
                                    )
                                    select 
                                     BARCODE, PRODUCTIONLINEID, PRODUCTIONLINECODE, PRODUCTIONLINENAME, 
                                                    PROCEDUREMODEL, MODELTYPE, REWORKPROCEDUREID, 
                                                    ISPUBLICBODY, GOODSID, GOODSCODE, GOODSNAME, 
                                                    USERID, GROUTINGDAILYID, GROUTINGDAILYDETAILID, GROUTINGDATE, 
                                                    GROUTINGLINEID, GROUTINGLINECODE, GROUTINGLINENAME, GMOULDTYPEID, 
                                                    CANMANYTIMES, GROUTINGLINEDETAILID, GROUTINGMOULDCODE, MOULDCODE, 
                                                    REMARKS, ACCOUNTID, VALUEFLAG, CREATETIME, 
                                                    CREATEUSERID, UPDATETIME, UPDATEUSERID,optimestamp,
                                                    ISREFIRE, GOODSLEVELID, GOODSLEVELTYPEID, DEFECTFLAG, 
                                                     GROUTINGUSERID, GROUTINGUSERCODE, GROUTINGNUM, 
                                                    KILNID, KILNCODE, KILNNAME, KILNCARID, 
                                                    KILNCARCODE, KILNCARNAME, KILNCARBATCHNO, KILNCARPOSITION,SpecialRepairFlag,FlowProcedureID
                                                    ,FlowProcedureTime,ProcedureID,ProcedureTime,ProductionDataID,1,sysdate,logoid,IsReworkFlag,SemiCheckID,:DeletedUserID,:DeletedUserCode from TP_PM_InProductionTrash p where p.barcode in (" + str.ToString() + ")";

                // The insert runs first, while the trash rows it copies from still exist.
                result += transaction.ExecuteNonQuery(sqlInsert, insertParametersList.ToArray());

                // This runs before the trash rows are gone, since it is filtered by the same
                // subquery over TP_PM_InProductionTrash. After the trash delete it would have no
                // barcodes to match.
                string sqlDeleteProductionIn = "delete from tp_pm_productiondatain p where p.barcode in (" + str.ToString() + ")";
                result += transaction.ExecuteNonQuery(sqlDeleteProductionIn, ParametersList.ToArray());

                string sqlDel = "delete from TP_PM_InProductionTrash p where p.barcode in (" + str.ToString() + ")";
                // Deleting the trash rows comes last because both earlier statements find their
                // barcodes through the subquery over this table.
                result += transaction.ExecuteNonQuery(sqlDel, ParametersList.ToArray());

                // As in the per-barcode method, only a zero total across the insert and both
                // deletes rolls back. If the subquery selects no barcode, all three counts are 0
                // and nothing is committed.
                if (result == 0)
                {
                    transaction.Rollback();
                    transaction.Disconnect();
                }
                else
                {
                    transaction.Commit();
                    transaction.Disconnect();
                }

            }
            catch (Exception ex)
            {
                if (transaction.ConnState == ConnectionState.Open)
                {
                    transaction.Rollback();
                    transaction.Disconnect();
                }

                throw ex;
            }
            finally
            {
                if (transaction.ConnState == ConnectionState.Open)
                    transaction.Disconnect();
            }

            return result;
        }

        /// <summary>
        /// Builds the base barcode SELECT for SaveClearAllInproductionTrash: active (ValueFlag = 1)
        /// trash rows of one account, left-joined to tp_pm_scrapproduct so callers can filter on
        /// scrap columns. The int account ID is concatenated as a literal. The text ends with no
        /// trailing clause, so callers can append " AND ..." conditions and wrap the whole query in
        /// "in ( ... )". The join can return a barcode several times when it has several scrap
        /// records.
        /// </summary>
        private static string GetClearInproductionTrashData(int accountid)
        {
            string sql =
            "SELECT "+
            "  TP_PM_InProductionTrash.BarCode "+
            "  FROM TP_PM_InProductionTrash " +
            "  left join " +
            " tp_pm_scrapproduct " +
            "  on "+
            " tp_pm_scrapproduct.barcode=TP_PM_InProductionTrash.barcode "+
            "  Where 1=1 and " +
            " TP_PM_InProductionTrash.ValueFlag = 1" +
            "   and TP_PM_InProductionTrash.AccountID= " + accountid;

            return sql;
        }


        /// <summary>
        /// 保存移出临时表
        /// </summary>
        /// <param name="barcodes">条码</param>
        /// <returns></returns>
        public static int SaveClearInproductionTmp(string barcodes)
        {
            // Deletes the listed barcodes from the temporary table outright, without copying them
            // anywhere; the return value is the number of rows deleted across all barcodes.
            int result = 0;
            IDBTransaction transaction = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {

                string sql = "";
                // Split on commas with no trimming, as in SaveClearInproductionTrash; a barcode
                // that is not in the table adds 0.
                string[] barcode = barcodes.Split(',');
                OracleParameter[] parameter = null;

                for (int i = 0; i < barcode.Length; i++)
                {
                    parameter = new OracleParameter[] {
                        new OracleParameter(":barcode", OracleDbType.NVarchar2, barcode[i], ParameterDirection.Input)
                    };

                    sql = @"delete from TP_PM_InProduction_Tmp  p where p.barcode =:barcode";
                    result += transaction.ExecuteNonQuery(sql, parameter);
                }

                // Zero deleted rows for the whole list rolls back; otherwise all deletes are
                // committed together. Example: for "A1,B2,C3" with A1 and C3 present once each,
                // result is 2 and the deletes are committed.
                if (result == 0)
                {
                    transaction.Rollback();
                    transaction.Disconnect();
                }
                else
                {
                    transaction.Commit();
                    transaction.Disconnect();
                }
            }
            catch (System.Exception ex)
            {
                if (transaction.ConnState == ConnectionState.Open)
                {
                    transaction.Rollback();
                    transaction.Disconnect();
                }
                throw ex;
            }
            finally
            {
                if (transaction.ConnState == ConnectionState.Open)
                    transaction.Disconnect();
            }

            return result;
        }

        /// <summary>
        /// 保存全部
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static int SaveClearAllInproductionTmp(SUserInfo user, FPM2112_SE se)
        {
            // Deletes every temporary-table row whose barcode is selected by the account's base
            // query plus the filters from se, and returns the number of rows deleted.
            int result = 0;
            IDBTransaction transaction = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                List<OracleParameter> ParametersList = new List<OracleParameter>();
                // GetClearInproductionTmpData has the same shape as the trash query but runs over
                // TP_PM_InProduction_Tmp. With se null, no filter is added and every active row of
                // the account is deleted.
                StringBuilder str = new StringBuilder(GetClearInproductionTmpData(user.AccountID));
                if (se != null)
                {
                    if (!string.IsNullOrEmpty(se.ProductionLineIDS))
                    {
                        // A comma-wrapped whole-ID match, as in the trash version, here on the
                        // temporary table's ProductionLineID.
                        str.Append(" " + " AND instr(','||:ProductionLineIDS||',',','||TP_PM_InProduction_Tmp.ProductionLineID||',')>0 ");
                        ParametersList.Add(new OracleParameter(":ProductionLineIDS", OracleDbType.NVarchar2, se.ProductionLineIDS, ParameterDirection.Input));
                    }
                    if (!string.IsNullOrEmpty(se.ProcedureIDS))
                    {
                        str.Append(" " + " AND instr(','||:ProcedureIDS||',',','||TP_PM_InProduction_Tmp.ProcedureID||',')>0 ");
                        ParametersList.Add(new OracleParameter(":ProcedureIDS", OracleDbType.NVarchar2, se.ProcedureIDS, ParameterDirection.Input));
                    }
                    if (se.UpdateTimeStart != null)
                    {
                        str.Append(" " + " AND TP_PM_InProduction_Tmp.Proceduretime >= :UpdateTimeStart ");
                        ParametersList.Add(new OracleParameter(":UpdateTimeStart", OracleDbType.Date, se.UpdateTimeStart.Value, ParameterDirection.Input));
                    }
                    if (se.UpdateTimeEnd != null)
                    {
                        str.Append(" " + " AND TP_PM_InProduction_Tmp.Proceduretime <= :UpdateTimeEnd ");
                        ParametersList.Add(new OracleParameter(":UpdateTimeEnd", OracleDbType.Date, se.UpdateTimeEnd.Value, ParameterDirection.Input));
                    }
                    //报废起始
                    if (se.ScrapDataStart != null)
                    {
                        str.Append(" " + " AND TP_PM_SCRAPPRODUCT.SCRAPDATE >= trunc(:ScrapDateStart) ");
                        ParametersList.Add(new OracleParameter(":ScrapDateStart", OracleDbType.Date, se.ScrapDataStart.Value, ParameterDirection.Input));
                    }
                    //报废截止
                    if (se.ScrapDataEnd != null)
                    {
                        str.Append(" " + " AND TP_PM_SCRAPPRODUCT.SCRAPDATE <= trunc(:ScrapDateEnd)");
                        ParametersList.Add(new OracleParameter(":ScrapDateEnd", OracleDbType.Date, se.ScrapDataEnd.Value, ParameterDirection.Input));
                    }

                    // Unlike SaveClearAllInproductionTrash, this method adds the level-type filter
                    // only when a value is supplied. When it is added, it also drops barcodes with
                    // no scrap record, since the left-joined column is NULL for them.
                    if (se.GooddLevelTypeID != null)
                    {
                        str.Append(" " + " AND TP_PM_SCRAPPRODUCT.GOODSLEVELTYPEID = :GooddLevelTypeID ");
                        ParametersList.Add(new OracleParameter(":GooddLevelTypeID", OracleDbType.Int32, se.GooddLevelTypeID, ParameterDirection.Input));
                    }
                    // TrashFlag is always applied when se is given, which splits the table by
                    // origin. Rows copied in by the trash-clearing methods carry 1, and rows with
                    // 0 are the ones ResetBarCode sends back to tp_pm_inproduction.
                    str.Append(" " + " AND TP_PM_InProduction_Tmp.TrashFlag = :TrashFlag ");
                    ParametersList.Add(new OracleParameter(":TrashFlag", OracleDbType.Int32, se.TrashFlag, ParameterDirection.Input));
                }

                // The subquery reads the table that the delete targets. It lists the matching
                // barcodes, and every row holding one of those barcodes is removed, so
                // ParametersList is the only parameter set needed.
                string sqlDel = "delete from TP_PM_InProduction_Tmp p where p.barcode in (" + str.ToString() + ")";
                result += transaction.ExecuteNonQuery(sqlDel, ParametersList.ToArray());

                // Rolls back only when no row was deleted, so a filter that matches nothing leaves
                // the table untouched and returns 0.
                if (result == 0)
                {
                    transaction.Rollback();
                    transaction.Disconnect();
                }
                else
                {
                    transaction.Commit();
                    transaction.Disconnect();
                }

            }
            catch (Exception ex)
            {
                if (transaction.ConnState == ConnectionState.Open)
                {
                    transaction.Rollback();
                    transaction.Disconnect();
                }

                throw ex;
            }
            finally
            {
                if (transaction.ConnState == ConnectionState.Open)
                    transaction.Disconnect();
            }

            return result;
        }

        /// <summary>
        /// Builds the base barcode query for SaveClearAllInproductionTmp: active (ValueFlag = 1)
        /// temporary-table rows of one account, left-joined to tp_pm_scrapproduct so scrap filters
        /// can be appended. The int account ID is inlined, and the caller wraps the text in "in (
        /// ... )".
        /// </summary>
        private static string GetClearInproductionTmpData(int accountid)
        {
            string sql =
            "SELECT "+
            "  TP_PM_InProduction_Tmp.BarCode "+
            "  FROM TP_PM_InProduction_Tmp " +
            "  left join " +
            " tp_pm_scrapproduct " +
            "  on "+
            " tp_pm_scrapproduct.barcode=TP_PM_InProduction_Tmp.barcode "+
            "  Where 1=1 and " +
            " TP_PM_InProduction_Tmp.ValueFlag = 1" +
            "   and TP_PM_InProduction_Tmp.AccountID= " + accountid;

            return sql;
        }

        /// <summary>
        /// 根据条码移出临时表
        /// </summary>
        /// <param name="barcode">条码</param>
        /// <returns></returns>
        public static int ResetBarCode(string barcode)
        {
            // Moves a single barcode out of the temporary table and back into production. It
            // returns -1 when the barcode is not in the temporary table; otherwise it returns the
            // total rows affected by the restore insert, the production data insert and the
            // delete.
            int result = 0;
            IDBTransaction transaction = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                // The barcode's trashflag decides which table it returns to; if several rows come
                // back, only the first one is read.
                string sql = "select trashflag from Tp_Pm_Inproduction_Tmp where barcode=:barcode";
                OracleParameter[] parameter = new OracleParameter[] {
                        new OracleParameter(":barcode", OracleDbType.NVarchar2, barcode, ParameterDirection.Input)};
                OracleParameter[] param = parameter;
                param=parameter;
                DataSet dsResult = transaction.GetSqlResultToDs(sql,param);
                // No temporary row means there is nothing to restore, so the transaction is rolled
                // back and -1 is returned. Callers can tell this apart from a zero row count. The
                // finally block still runs after this return.
                if (dsResult != null && dsResult.Tables[0].Rows.Count == 0)
                { 
                    transaction.Rollback();
                    transaction.Disconnect();
                    return -1; }

                //flag为0时   将数据移回在产表中
                //flag为1时   将数据移回在产垃圾表中
                if (dsResult.Tables[0].Rows[0]["trashflag"].ToString()=="0")
                {
                    // A trashflag of "0" sends the row back to tp_pm_inproduction. The insert has
                    // no column list, so the select list must keep the exact column order of
                    // tp_pm_inproduction, and the literal 0 after ProductionDataID fills one of
                    // those positions.
                    sql = @"insert into tp_pm_inproduction select
                             BARCODE, PRODUCTIONLINEID, PRODUCTIONLINECODE, PRODUCTIONLINENAME, 
                                                    PROCEDUREMODEL, MODELTYPE, REWORKPROCEDUREID, 
                                                    ISPUBLICBODY, GOODSID, GOODSCODE, GOODSNAME, 
                                                    USERID, GROUTINGDAILYID, GROUTINGDAILYDETAILID, GROUTINGDATE, 
                                                    GROUTINGLINEID, GROUTINGLINECODE, GROUTINGLINENAME, GMOULDTYPEID, 
                                                    CANMANYTIMES, GROUTINGLINEDETAILID, GROUTINGMOULDCODE, MOULDCODE, 
                                                    REMARKS, ACCOUNTID, VALUEFLAG, CREATETIME, 
                                                    CREATEUSERID, UPDATETIME, UPDATEUSERID,optimestamp,
                                                    ISREFIRE, GOODSLEVELID, GOODSLEVELTYPEID, DEFECTFLAG, 
                                                     GROUTINGUSERID, GROUTINGUSERCODE, GROUTINGNUM, 
                                                    KILNID, KILNCODE, KILNNAME, KILNCARID, 
                                                    KILNCARCODE, KILNCARNAME, KILNCARBATCHNO, KILNCARPOSITION,SpecialRepairFlag,FlowProcedureID
                                                    ,FlowProcedureTime,ProcedureID,ProcedureTime,ProductionDataID,0,logoid,IsReworkFlag,SemiCheckID
                        from TP_PM_InProduction_Tmp  p where p.barcode = :barcode";
                } 
                else 
                {
                    // Any other trashflag, including the 1 written by the trash-clearing methods,
                    // sends the row back to tp_pm_inproductiontrash. This select list has its own
                    // order (defectflag right after MODELTYPE, ISRefire after ISPUBLICBODY, and no
                    // trashflag or deleted-user columns) because it also depends on the target
                    // table's positional column order.
                    sql = @"insert into tp_pm_inproductiontrash select
                             BARCODE, PRODUCTIONLINEID, PRODUCTIONLINECODE, PRODUCTIONLINENAME, 
                                                    PROCEDUREMODEL, MODELTYPE, 
                                                    defectflag,
                                                    REWORKPROCEDUREID, 
                                                    ISPUBLICBODY, 
                                                    ISRefire,
                                                    GOODSLEVELID, GOODSLEVELTYPEID,
                                                    GOODSID, GOODSCODE, GOODSNAME, 
                                                    USERID, GROUTINGDAILYID, GROUTINGDAILYDETAILID, GROUTINGDATE, 
                                                    GROUTINGLINEID, GROUTINGLINECODE, GROUTINGLINENAME, GMOULDTYPEID, 
                                                    CANMANYTIMES, GROUTINGLINEDETAILID, GROUTINGMOULDCODE, MOULDCODE, 
                                                    GROUTINGUSERID, GROUTINGUSERCODE, GROUTINGNUM, 
                                                    REMARKS, 
                                                    KILNID, KILNCODE, KILNNAME, KILNCARID, 
                                                    KILNCARCODE, KILNCARNAME, KILNCARBATCHNO, KILNCARPOSITION,
                                                    ACCOUNTID, VALUEFLAG, CREATETIME, 
                                                    CREATEUSERID, UPDATETIME, UPDATEUSERID,optimestamp,
                                                    SpecialRepairFlag,FlowProcedureID
                                                    ,FlowProcedureTime,ProcedureID,ProcedureTime,ProductionDataID,logoid,IsReworkFlag,SemiCheckID
                        from TP_PM_InProduction_Tmp  p where p.barcode = :barcode";
                }
                // The same single :barcode array serves every statement in this method, including
                // the next one, which references :barcode twice.
                result += transaction.ExecuteNonQuery(sql, param);

                // Rebuilds the barcode's tp_pm_productiondatain rows, which the trash-clearing
                // methods deleted, from tp_pm_productiondata. The NOT IN subquery skips production
                // data IDs that are already present. Example: with IDs 10, 11 and 12 in
                // productiondata and 11 still in productiondatain, only 10 and 12 are inserted.
                // The literal '1' fills one positional column.
                sql = @"insert into tp_pm_productiondatain
                    select 
                         pd.PRODUCTIONDATAID,
                            pd.BARCODE,
                             pd.CENTRALIZEDBATCHNO,
                            pd.PRODUCTIONLINEID,
                            pd.PRODUCTIONLINECODE,
                            pd.PRODUCTIONLINENAME,
                             pd.PROCEDUREID,
                             pd.PROCEDURECODE,
                            pd.PROCEDURENAME,
                            pd.PROCEDUREMODEL,
                             pd.MODELTYPE,
                              pd.PIECETYPE,
                             pd.ISREWORKED,
                             pd.NODETYPE,
                              pd.ISPUBLICBODY,
                             pd.ISREFIRE,
                            pd.ORGANIZATIONID,
                             pd.GOODSID,
                             pd.GOODSCODE,
                              pd.GOODSNAME,
                               pd.USERID,
                                 pd.USERCODE,
                                  pd.USERNAME,
                                 pd.KILNID,
                                 pd.KILNCODE,
                                 pd.KILNNAME,
                                pd.KILNCARID,
                                 pd.KILNCARCODE,
                                pd.KILNCARNAME,
                                pd.KILNCARBATCHNO,
                                 pd.KILNCARPOSITION,
                                 pd.REWORKPROCEDUREID,
                                pd.REWORKPROCEDURECODE,
                                pd.REWORKPROCEDURENAME,
                                 pd.REMARKS,pd.ACCOUNTDATE,pd.SETTLEMENTFLAG,pd.ACCOUNTID,pd.VALUEFLAG,
                                 pd.CREATETIME,pd.CREATEUSERID,pd.UPDATETIME,pd.UPDATEUSERID,pd.OPTIMESTAMP,
                                 pd.GOODSLEVELID,pd.GOODSLEVELTYPEID,pd.GROUTINGDATE,pd.GROUTINGMOULDCODE,pd.MOULDCODE,
                                pd.GROUTINGUSERID,pd.GROUTINGUSERCODE,pd.GROUTINGNUM,pd.GROUTINGDAILYID,pd.GROUTINGDAILYDETAILID,
                                pd.GROUTINGLINEID,pd.GROUTINGLINECODE,pd.GROUTINGLINENAME,pd.GMOULDTYPEID,pd.CANMANYTIMES,
                                 pd.GROUTINGLINEDETAILID,pd.SPECIALREPAIRFLAG,pd.CLASSESSETTINGID,
                            '1',pd.LOGOID,
                            pd.BackOutTime,pd.BackOutUserID,pd.BackOutUserCode,pd.checktime
                      from tp_pm_productiondata pd
                     where pd.barcode = :barcode
                       and pd.productiondataid not in
                           (select pp.productiondataid
                              from tp_pm_productiondatain pp
                             where pp.barcode = :barcode)";
                result += transaction.ExecuteNonQuery(sql, param);
                sql = @"delete from TP_PM_InProduction_Tmp  p where p.barcode =:barcode";
                // Removes the temporary row last, after the restore insert has copied it.
                result += transaction.ExecuteNonQuery(sql, param);

                // Example: one temporary row restored, two production data rows added and one
                // temporary row deleted gives 1 + 2 + 1 = 4, which is committed. A rollback
                // happens only when all three statements report 0.
                if (result == 0)
                {
                    transaction.Rollback();
                    transaction.Disconnect();
                }
                else
                {
                    transaction.Commit();
                    transaction.Disconnect();
                }
            }
            catch (System.Exception ex)
            {
                if (transaction.ConnState == ConnectionState.Open)
                {
                    transaction.Rollback();
                    transaction.Disconnect();
                }
                throw ex;
            }
            finally
            {
                if (transaction.ConnState == ConnectionState.Open)
                    transaction.Disconnect();
            }

            return result;
        }
    }
}
