/*
 * Static Oracle data-access methods for production records. They scrap an in-check batch's
 * first-pass qualified items by copying their in-production rows into a temp table and deleting
 * them, change logos for one barcode or for a list of finished barcodes with a change record
 * written for each, and reassign a handover order ID. Each public method opens its own transaction
 * from ClsDbFactory and runs its statements in order on it. It then commits and disconnects, or on
 * any exception rolls back if the connection is still open and rethrows. SaveClearInCheckedAll
 * builds one filtered barcode subquery and reuses it as an IN clause in each statement;
 * AddInListParameters turns comma-separated filters into bind parameters for it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Oracle.DataAccess.Client;
using System.Data.Common;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    /// <summary>
    /// 公共mes模块dll
    /// </summary>
    public partial class PMModuleLogicDAL
    {
        #region 一次合格品报废
        /// <summary>
        /// 一次合格品报废-全部报废
        /// </summary>
        /// <param name="inCheckedID"></param>
        /// <param name="procedureIDs"></param>
        /// <param name="goodsCodes"></param>
        /// <param name="startDateTime"></param>
        /// <param name="endDateTime"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static int SaveClearInCheckedAll(int inCheckedID, string procedureIDs, string goodsCodes, DateTime? startDateTime, DateTime? endDateTime, SUserInfo sUserInfo)
        {
            string m_strSql = "";
            string m_strExecSql = "";
            OracleParameter[] oracleParameter = null;
            List<OracleParameter> parameterList = new List<OracleParameter>();
            int count = 0;
            // The transaction is created before the try block, so the catch and finally blocks can
            // always reach it to roll back or disconnect.
            IDBTransaction dbaccess = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);

            try
            {
                // The barcode subquery is evaluated again inside every later statement. Accepting
                // flag '0' or '9' keeps the same rows selected after the first update turns '0'
                // into '9'. Rows of model types 1, 2, 3 or 6, rework rows and in-scrap rows are
                // excluded, while a null model type is allowed.
                m_strSql = "select p.barcode from TP_PM_INCHECKEDDETAIL p  inner join tp_pm_inproduction pin on pin.barcode = p.barcode and p.PROCEDUREID = pin.PROCEDUREID " +
                    "where p.INCHECKEDID=:InCheckedID and p.InCheckedFlag in ('0','9') and (pin.modeltype is null or pin.modeltype not in (1,2,3,6)) and pin.IsReworkFlag='0' and pin.InScrapFlag='0'";
                // This parameter list is shared by the subquery and by every statement built
                // around it, so the filter parameters added below must match the placeholders
                // appended to m_strSql.
                parameterList.Add(new OracleParameter(":InCheckedID", OracleDbType.Int32, inCheckedID, ParameterDirection.Input));
                // A null or empty list means no procedure filter. For example, "3, 5" appends "in
                // (:ProcedureID0,:ProcedureID1)" and binds "3" and "5".
                if (!string.IsNullOrEmpty(procedureIDs))
                {
                    m_strSql += " and p.PROCEDUREID in (" + AddInListParameters(":ProcedureID", procedureIDs, parameterList) + ")";
                }
                if (!string.IsNullOrEmpty(goodsCodes))
                {
                    m_strSql += " and p.GoodsID in (" + AddInListParameters(":GoodsID", goodsCodes, parameterList) + ")";
                }
                // Only startDateTime switches the date range on. endDateTime is bound as given,
                // even when it has no value.
                if (startDateTime.HasValue)
                {
                    m_strSql += " AND pin.ProcedureTime >= :Createdate AND pin.ProcedureTime <= :EndDate ";
                    parameterList.Add(new OracleParameter(":Createdate", OracleDbType.Date, startDateTime, ParameterDirection.Input));
                    parameterList.Add(new OracleParameter(":EndDate", OracleDbType.Date, endDateTime, ParameterDirection.Input));
                }
                // This array snapshot is passed to each statement. The insert below gets a copy
                // with extra parameters, so this array keeps only the subquery's parameters.
                oracleParameter = parameterList.ToArray();

                //非已报废清零
                m_strExecSql = "update TP_PM_INCHECKEDDETAIL p set p.INCHECKEDFLAG = '9' /*, p.valueflag='0'*/ where p.INCHECKEDID=:InCheckedID and p.barcode in (" + m_strSql + ") and p.InCheckedFlag='0'";
                // Marks the still-unprocessed ('0') detail rows as '9', the intermediate state
                // that the final update at the end turns into '3'.
                count += dbaccess.ExecuteNonQuery(m_strExecSql, oracleParameter);

                //日志
                m_strExecSql = @"insert into tp_pm_inproduction_tmp 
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
                                                    ,FlowProcedureTime,ProcedureID,ProcedureTime,ProductionDataID,0,sysdate,logoid,ISREWORKFLAG,SEMICHECKID,:DeletedUserID,:DeletedUserCode from tp_pm_inproduction pp where pp.barcode in (" + m_strSql + ")";
                // Copies the shared parameters so that DeletedUserID and DeletedUserCode are bound
                // only for the insert, whose text is the only one that uses them.
                List<OracleParameter> insertParameterList = new List<OracleParameter>(oracleParameter);
                insertParameterList.Add(new OracleParameter(":DeletedUserID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input));
                insertParameterList.Add(new OracleParameter(":DeletedUserCode", OracleDbType.Varchar2, sUserInfo.UserCode, ParameterDirection.Input));
                // Copies each matching in-production row into tp_pm_inproduction_tmp with
                // trashflag 0, the current sysdate as deleted time, and the acting user's ID and
                // code. This must run before the deletes, which remove the source rows.
                count += dbaccess.ExecuteNonQuery(m_strExecSql, insertParameterList.ToArray());

                //删除产品
                m_strExecSql = " delete from tp_pm_productiondatain pp where pp.barcode in(" + m_strSql + ")";
                // tp_pm_productiondatain is cleared first because the subquery joins
                // tp_pm_inproduction. Once that table's rows are deleted on the next line, the
                // subquery matches nothing.
                count += dbaccess.ExecuteNonQuery(m_strExecSql, oracleParameter);
                m_strExecSql = " delete from tp_pm_inproduction pp where pp.barcode in(" + m_strSql + ")";
                count += dbaccess.ExecuteNonQuery(m_strExecSql, oracleParameter);

                //修改状态
                m_strExecSql = " update TP_PM_INCHECKEDDETAIL p set p.INCHECKEDFLAG = '3' where p.INCHECKEDFLAG='9' and p.InCheckedID=" + inCheckedID + "";
                // Every '9' row of this in-check becomes '3', including '9' rows outside the
                // current procedure, goods or date filters, because only the flag and the in-check
                // ID are tested here. The ID is concatenated into the text as an integer.
                count += dbaccess.ExecuteNonQuery(m_strExecSql, oracleParameter);

                // count is the sum of affected rows across all five statements. Zero means nothing
                // matched, so the empty transaction is rolled back instead of committed.
                if (count == 0)
                {
                    dbaccess.Rollback();
                    dbaccess.Disconnect();
                }
                else
                {
                    dbaccess.Commit();
                    dbaccess.Disconnect();
                }
            }
            catch (Exception ex)
            {
                // Rollback is attempted only while the connection is open; the exception is always
                // rethrown to the caller.
                if (dbaccess.ConnState == ConnectionState.Open)
                {
                    dbaccess.Rollback();
                    dbaccess.Disconnect();
                }
                throw ex;
            }
            finally
            {
                // On the normal path both branches have already disconnected, so this only acts if
                // the connection is still open.
                if (dbaccess.ConnState == ConnectionState.Open)
                    dbaccess.Disconnect();
            }

            // Returns the combined row total. For two matching barcodes that each have one row in
            // every table, that is 2 flagged + 2 copied + 2 + 2 deleted + 2 finalised = 10.
            return count;
        }

        /// <summary>
        /// 将逗号分隔的值转为绑定参数列表
        /// </summary>
        /// <param name="prefix"></param>
        /// <param name="values"></param>
        /// <param name="parameterList"></param>
        /// <returns></returns>
        private static string AddInListParameters(string prefix, string values, List<OracleParameter> parameterList)
        {
            // Splits on commas, then trims whitespace and single quotes from each item, so "'A01',
            // 'B02'" with prefix ":GoodsID" returns ":GoodsID0,:GoodsID1" and binds A01 and B02.
            // An empty item, as in "A,,B", is bound as an empty string. The index suffix keeps
            // names unique within one call, so each prefix should be used only once per parameter
            // list.
            string[] items = values.Split(',');
            string names = "";
            for (int index = 0; index < items.Length; index++)
            {
                string name = prefix + index;
                names += (index == 0 ? "" : ",") + name;
                parameterList.Add(new OracleParameter(name, OracleDbType.Varchar2, items[index].Trim().Trim('\''), ParameterDirection.Input));
            }
            return names;
        }

        #endregion 

        #region Logo公共方法，PM模块，生产运营模块都可能用到
        /// <summary>
        /// 修改条码logo
        /// </summary>
        /// <param name="barcode"></param>
        /// <param name="logoid"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static int SaveBarCodeLogo(string barcode, int logoid, SUserInfo sUserInfo)
        {
            string m_strSql = "";
            OracleParameter[] oracleParameters = null;
            int count = 0;
            IDBTransaction dbaccess = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);

            try
            {
                // The barcode is resolved through the database function FUN_CMN_GetBarCode for the
                // user's account. The returned string replaces the argument and is used in every
                // later statement and in the change record.
                m_strSql = "select FUN_CMN_GetBarCode(:barcode,null,:accountid) From DUAL";
                barcode = dbaccess.GetSqlResultToStr(m_strSql, new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input), new OracleParameter(":accountid", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input));

                oracleParameters = null;
				object oldlogoid = null;
                object procedureid = null;
                m_strSql = "";
                m_strSql = "select logoid from tp_pm_groutingdailydetail where barcode=:barcode";
                // The old logo is read before any update so the change record can store it.
                oldlogoid = dbaccess.GetSqlResultToObj(m_strSql, new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input));
                
                m_strSql = "update tp_pm_groutingdailydetail set logoid=:logoid,updateuserid=:updateuserid where barcode=:barcode";
                oracleParameters = new OracleParameter[3];
                oracleParameters[0] = new OracleParameter(":logoid", OracleDbType.Int32, logoid, ParameterDirection.Input);
                oracleParameters[1] = new OracleParameter(":updateuserid", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input);
                oracleParameters[2] = new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input);
                // The same three parameters are reused for the updates on five tables. A barcode
                // that is absent from a table simply affects zero rows there.
                count = dbaccess.ExecuteNonQuery(m_strSql, oracleParameters);

                m_strSql = "update tp_pm_inproduction set logoid=:logoid,updateuserid=:updateuserid where barcode=:barcode";
                // count is overwritten here, so the check below depends only on whether
                // tp_pm_inproduction had the barcode.
                count = dbaccess.ExecuteNonQuery(m_strSql, oracleParameters);

                if (count > 0)
                {
                    // The procedure ID is looked up only when the barcode is still in production;
                    // otherwise procedureid stays null and the record stores it that way.
                    m_strSql = "select ProcedureID from tp_pm_inproduction where barcode=:barcode";
                    procedureid = dbaccess.GetSqlResultToObj(m_strSql, new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input));
                }

                m_strSql = "update tp_pm_inproductiontrash set logoid=:logoid,updateuserid=:updateuserid where barcode=:barcode";
                // Each of these updates overwrites count again; their results do not affect the
                // return value.
                count = dbaccess.ExecuteNonQuery(m_strSql, oracleParameters);

                m_strSql = "update tp_pm_inproduction_tmp set logoid=:logoid,updateuserid=:updateuserid where barcode=:barcode";
                count = dbaccess.ExecuteNonQuery(m_strSql, oracleParameters);

                m_strSql = "update tp_pm_finishedproduct set logoid=:logoid,updateuserid=:updateuserid where barcode=:barcode";
                count = dbaccess.ExecuteNonQuery(m_strSql, oracleParameters);

                m_strSql = @"INSERT INTO TP_PM_LOGOCHANGEDRECORD
  (BARCODE
  ,OLDLOGOID
  ,NEWLOGOID
  ,PROCEDUREID
  ,REMARKS
  ,ACCOUNTID
  ,CREATETIME
  ,CREATEUSERID)
VALUES
  (:BARCODE
  ,:OLDLOGOID
  ,:NEWLOGOID
  ,:PROCEDUREID
  ,NULL
  ,:ACCOUNTID
  ,SYSDATE
  ,:CREATEUSERID)";
                // A new array is built because the insert uses a different set of names.
                oracleParameters = new OracleParameter[6];
                oracleParameters[0] = new OracleParameter(":OLDLOGOID", OracleDbType.Int32, oldlogoid, ParameterDirection.Input);
                oracleParameters[1] = new OracleParameter(":NEWLOGOID", OracleDbType.Int32, logoid, ParameterDirection.Input);
                oracleParameters[2] = new OracleParameter(":PROCEDUREID", OracleDbType.Int32, procedureid, ParameterDirection.Input);
                oracleParameters[3] = new OracleParameter(":ACCOUNTID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input);
                oracleParameters[4] = new OracleParameter(":CREATEUSERID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input);
                oracleParameters[5] = new OracleParameter(":BARCODE", OracleDbType.Varchar2, barcode, ParameterDirection.Input);
                // count now holds only the insert's row count, so the method returns the number of
                // change records written rather than the number of updated rows.
                count = dbaccess.ExecuteNonQuery(m_strSql, oracleParameters);

                // Commits every update and the change record together; an exception before this
                // point rolls all of them back in the catch block.
                dbaccess.Commit();
                dbaccess.Disconnect();
            }
            catch (Exception ex)
            {
                if (dbaccess.ConnState == ConnectionState.Open)
                {
                    dbaccess.Rollback();
                    dbaccess.Disconnect();
                }
                throw ex;
            }

            return count;

        }

        /// <summary>
        /// 修改成品logo
        /// </summary>
        /// <param name="barcodes"></param>
        /// <param name="logoid"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static int SetFinishedLogo(string[] barcodes, int logoid, SUserInfo sUserInfo)
        {
            int count = 0;
            IDBTransaction dbaccess = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);

            try
            {
                OracleParameter[] oracleParameters = null;
                object oldlogoid = null;
                object groutingdailydetailid=null;
                string m_strSql = "";
                DataTable data = null;
                // All barcodes share one transaction, so an exception on any barcode rolls back
                // the changes for every barcode.
                foreach (string barcode in barcodes)
                {
                    m_strSql = "select groutingdailydetailid, logoid from tp_pm_groutingdailydetail where barcode=:barcode";
                    data = dbaccess.GetSqlResultToDt(m_strSql, new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input));
                    // A barcode with no grouting detail row is skipped silently, with no update
                    // and no change record.
                    if (data == null || data.Rows.Count == 0)
                    {
                        continue;
                    }
                    // If several detail rows share the barcode, only the first row's values are
                    // read.
                    groutingdailydetailid = data.Rows[0]["groutingdailydetailid"];
                    oldlogoid = data.Rows[0]["logoid"];

                    #region logo

                    m_strSql = "update tp_pm_groutingdailydetail set logoid=:logoid,updateuserid=:updateuserid where barcode=:barcode";
                    oracleParameters = new OracleParameter[3];
                    oracleParameters[0] = new OracleParameter(":logoid", OracleDbType.Int32, logoid, ParameterDirection.Input);
                    oracleParameters[1] = new OracleParameter(":updateuserid", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input);
                    oracleParameters[2] = new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input);
                    // count accumulates across barcodes. For three barcodes that each have one
                    // detail row and one finished-product row, the total is 3 × (1 + 1 + 1) = 9.
                    count += dbaccess.ExecuteNonQuery(m_strSql, oracleParameters);

                    m_strSql = "update tp_pm_finishedproduct set logoid=:logoid,updateuserid=:updateuserid where barcode=:barcode";
                    count += dbaccess.ExecuteNonQuery(m_strSql, oracleParameters);

                    // Unlike SaveBarCodeLogo, this record supplies no PROCEDUREID column.
                    m_strSql = @"INSERT INTO TP_PM_LOGOCHANGEDRECORD
  (BARCODE
  ,OLDLOGOID
  ,NEWLOGOID
  ,REMARKS
  ,ACCOUNTID
  ,CREATETIME
  ,CREATEUSERID)
VALUES
  (:BARCODE
  ,:OLDLOGOID
  ,:NEWLOGOID
  ,NULL
  ,:ACCOUNTID
  ,SYSDATE
  ,:CREATEUSERID)";
                    oracleParameters = new OracleParameter[5];
                    oracleParameters[0] = new OracleParameter(":OLDLOGOID", OracleDbType.Int32, oldlogoid, ParameterDirection.Input);
                    oracleParameters[1] = new OracleParameter(":NEWLOGOID", OracleDbType.Int32, logoid, ParameterDirection.Input);
                    oracleParameters[2] = new OracleParameter(":ACCOUNTID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input);
                    oracleParameters[3] = new OracleParameter(":CREATEUSERID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input);
                    oracleParameters[4] = new OracleParameter(":BARCODE", OracleDbType.Varchar2, barcode, ParameterDirection.Input);
                    count += dbaccess.ExecuteNonQuery(m_strSql, oracleParameters);
                    #endregion
                }

                // The commit runs even when every barcode was skipped or the array is empty, in
                // which case 0 is returned.
                dbaccess.Commit();
                dbaccess.Disconnect();
            }
            catch (Exception ex)
            {
                if (dbaccess.ConnState == ConnectionState.Open)
                {
                    dbaccess.Rollback();
                    dbaccess.Disconnect();
                }
                throw ex;
            }

            return count;

        }
        #endregion

        #region 下线单公共方法
        /// <summary>
        /// 设置产品下线单主键
        /// </summary>
        /// <param name="barcodes"></param>
        /// <param name="orderID"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static int SetHandoveredOrder(string[] barcodes, int orderID, SUserInfo sUserInfo)
        {
            int count = 0;
            IDBTransaction dbaccess = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);

            try
            {
                OracleParameter[] oracleParameters = null;
                string m_strSql = "";

                // Only finished-product rows whose FHOrderID is already non-null are updated, so
                // rows with no order ID keep it null.
                m_strSql = "update tp_pm_finishedproduct set FHOrderID=:FHOrderID,updateuserid=:updateuserid where barcode=:barcode and FHOrderID is not null";
                oracleParameters = new OracleParameter[3];
                // The barcode parameter starts with an empty placeholder; its Value is replaced
                // for each barcode so that one parameter array serves every execution.
                oracleParameters[0] = new OracleParameter(":barcode", OracleDbType.Varchar2, "", ParameterDirection.Input);
                oracleParameters[1] = new OracleParameter(":FHOrderID", OracleDbType.Int32, orderID, ParameterDirection.Input);
                oracleParameters[2] = new OracleParameter(":updateuserid", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input);
                foreach (string barcode in barcodes)
                {
                    oracleParameters[0].Value = barcode;
                    // Barcodes with no qualifying row add 0, so the result counts only the rows
                    // actually reassigned.
                    count += dbaccess.ExecuteNonQuery(m_strSql, oracleParameters);
                }
                // All reassignments commit together after the loop; an exception on any barcode
                // rolls back every earlier one.
                dbaccess.Commit();
                dbaccess.Disconnect();
            }
            catch (Exception ex)
            {
                if (dbaccess.ConnState == ConnectionState.Open)
                {
                    dbaccess.Rollback();
                    dbaccess.Disconnect();
                }
                throw ex;
            }

            return count;
        }

        #endregion

    }
}
