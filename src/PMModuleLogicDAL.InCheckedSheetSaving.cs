/*
 * Saves, scans and voids completed-goods inspection bills in Oracle, each public method opening
 * its own transaction from DataManager.ConnectionString and ending with either a commit or a
 * rollback. SaveInChecked creates a bill header and copies matching TP_PM_InProduction rows into
 * TP_PM_InCheckedDetail, or, for an existing bill, rewrites its name, remarks and inspector list.
 * UpdateInChecked handles one scanned barcode against a bill: it marks an already listed row as
 * passed, or adds an unlisted barcode as a failed row, and otherwise answers with a negative
 * status code. DisableInChecked voids a bill header by clearing its valueflag. All three commit
 * only when their running result is non-zero, roll back and rethrow on any exception, and close
 * the connection in finally if it is still open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Oracle.DataAccess.Client;
using System.Security.Cryptography;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.Service.CommonModuleLogic;
using Constant = Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.WCF.DataModels;


namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogicDAL
    {

        /// <summary>
        /// 完工送检保存方法
        /// </summary>
        public static int SaveInChecked(InProductionEntity[] inProductionEntity, string remarks, SUserInfo sUserInfo)
        {
            // Running total of affected rows across every statement below; a final total of 0
            // makes the method roll back instead of commit, and the same number is returned to the
            // caller.
            int result = 0;
            // The transaction object is created here but only opened by db.Connect() inside the
            // new-bill branch; the catch and finally blocks test ConnState, so they behave
            // correctly whether or not a connection was ever opened.
            IDBTransaction db = ClsDbFactory.CreateDBTransaction(Brisalin.LANLEVO.PRD.Basics.DataAccess.DataBaseType.OracleDataBase, DataManager.ConnectionString);

            try
            {
                // Only element [0] of the array is read anywhere in this method, and its
                // ReworkProcedureID decides the mode: 0 creates a new bill, while any other value
                // is treated as the InCheckedID of an existing bill to edit. An empty array throws
                // IndexOutOfRangeException here, which the catch rethrows.
                if (inProductionEntity[0].ReworkProcedureID == 0)
                {

                    //生成单据号：IPCyyyyMMddHHmmss
                    string InCheckedNo = string.Format("IPC{0}", DateTime.Now.ToString("yyyyMMddHHmmss"));

                    //获取会计月 
                    DateTime dtaccdate = CommonModuleLogic.CommonModuleLogic.GetAccountDate(db, sUserInfo);

                    //保存送检单
                    //送检单备注
                    string remark = remarks;

                    //打开连接
                    db.Connect();

                    //查询并返回单据ID
                    string sqlSel = "select SEQ_PM_InChecked_ID.nextval from dual";
                    // The bill ID comes from the Oracle sequence before the insert, so the same
                    // value can be bound into the header, every detail row and every inspector row
                    // of this bill. The bill number built above is "IPC" plus 14 digits for year,
                    // month, day, hour, minute and second, 17 characters in all.
                    int inchecked = Convert.ToInt32(db.GetSqlResultToStr(sqlSel, null));

                    // Header row for the new bill; AccountDate is the accounting date fetched
                    // above, INCHECKNAME is taken from CompleteProcedureName of the first entity,
                    // and both user columns record the current user.
                    sqlSel = @"insert into TP_PM_InChecked
                                (
                                    InCheckedID,
                                    InCheckedNo,
                                    AccountDate,
                                    Remarks,
                                    AccountID,
                                    CreateUserID,
                                    UpdateUserID,
                                    INCHECKNAME
                                ) values
                                (   :InCheckedID,
                                    :InCheckedNo,
                                    :AccountDate,
                                    :Remarks,
                                    :AccountID,
                                    :CreateUserID,
                                    :UpdateUserID,
                                    :INCHECKNAME
                                )";

                    // Parameters are listed in the same order as the placeholders in the
                    // statement, so the binding holds whether the data layer binds by name or by
                    // position.
                    OracleParameter[] oracleParamInCheck = new OracleParameter[] 
                    { 
                        new OracleParameter(":InCheckedID", OracleDbType.Int32, inchecked, ParameterDirection.Input),
                        new OracleParameter(":InCheckedNo", OracleDbType.NVarchar2, InCheckedNo, ParameterDirection.Input),
                        new OracleParameter(":AccountDate", OracleDbType.Date, dtaccdate, ParameterDirection.Input),
                        new OracleParameter(":Remarks", OracleDbType.NVarchar2, remark, ParameterDirection.Input),
                        new OracleParameter(":AccountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                        new OracleParameter(":CreateUserID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                        new OracleParameter(":UpdateUserID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                        new OracleParameter(":INCHECKNAME", OracleDbType.NVarchar2, inProductionEntity[0].CompleteProcedureName, ParameterDirection.Input),
                    };

                    // Starts the running total with the header insert's row count.
                    result = db.ExecuteNonQuery(sqlSel, oracleParamInCheck);


                    //查询条件中的条码存在，则新增条码至送检单
                    List<OracleParameter> oracleParam = null;
                    // Copies every in-production row that passes the optional filters appended
                    // below into the new bill in a single INSERT ... SELECT. Each copied row gets
                    // the new bill's ID and number, the current account and user, and valueflag 1.
                    // The joins to goods and goods type are needed only for the goods-type filter.
                    // "where 1=1" lets each filter be appended as an "AND ..." clause without
                    // tracking whether it is the first one.
                    sqlSel = @"
                       insert into TP_PM_InCheckedDetail
                        (
                            InCheckedID,
                            BarCode,
                            InCheckedNo,
                            ProductionLineID,
                            ProductionLineCode,
                            ProductionLineName,
                            ProcedureID,
                            ProcedureTime,
                            ProcedureModel,
                            ModelType,
                            DefectFlag,
                            ReworkProcedureID,
                            IsPublicBody,
                            IsReFire,
                            SpecialRepairFlag,
                            GoodsLevelID,
                            GoodsLevelTypeID,
                            GoodsID,
                            GoodsCode,
                            GoodsName,
                            UserID,
                            GroutingDailyID,
                            GroutingDailyDetailID,
                            GroutingDate,
                            GroutingLineID,
                            GroutingLineCode,
                            GroutingLineName,
                            GMouldTypeID,
                            CanManyTimes,
                            GroutingLineDetailID,
                            GroutingMouldCode,
                            MouldCode,
                            GroutingUserID,
                            GroutingUserCode,
                            GroutingNum,
                            Remarks,
                            KilnID,
                            KilnCode,
                            KilnName,
                            KilnCarID,
                            KilnCarCode,
                            KilnCarName,
                            KilnCarBatchNo,
                            KilnCarPosition,
                            AccountID,
                            CreateUserID,
                            UpdateUserID,
                            valueflag,
                            logoid,
                            ISREWORKFLAG,INSCRAPFLAG
                        )
                       select 
                            :InCheckedID,
                            inp.BarCode,
                            :InCheckedNo,
                            inp.ProductionLineID,
                            inp.ProductionLineCode,
                            inp.ProductionLineName,
                            inp.ProcedureID,
                            inp.ProcedureTime,
                            inp.ProcedureModel,
                            inp.ModelType,
                            inp.DefectFlag,
                            inp.ReworkProcedureID,
                            inp.IsPublicBody,
                            inp.IsReFire,
                            inp.SpecialRepairFlag,
                            inp.GoodsLevelID,
                            inp.GoodsLevelTypeID,
                            inp.GoodsID,
                            inp.GoodsCode,
                            inp.GoodsName,
                            inp.UserID,
                            inp.GroutingDailyID,
                            inp.GroutingDailyDetailID,
                            inp.GroutingDate,
                            inp.GroutingLineID,
                            inp.GroutingLineCode,
                            inp.GroutingLineName,
                            inp.GMouldTypeID,
                            inp.CanManyTimes,
                            inp.GroutingLineDetailID,
                            inp.GroutingMouldCode,
                            inp.MouldCode,
                            inp.GroutingUserID,
                            inp.GroutingUserCode,
                            inp.GroutingNum,
                            inp.Remarks,
                            inp.KilnID,
                            inp.KilnCode,
                            inp.KilnName,
                            inp.KilnCarID,
                            inp.KilnCarCode,
                            inp.KilnCarName,
                            inp.KilnCarBatchNo,
                            inp.KilnCarPosition,
                            :AccountID,
                            :CreateUserID,
                            :UpdateUserID,
                            1,
                            inp.logoid,
                            inp.ISREWORKFLAG,inp.INSCRAPFLAG
                       from TP_PM_InProduction inp
                      LEFT JOIN tp_mst_goods g
                        ON g.goodsid = inp.goodsid
                      LEFT JOIN tp_mst_goodsType gt
                        ON gt.goodstypeid = g.goodstypeid
                        where 1=1 
                      ";
                    // Filter parameters are added only when their clause is appended, so the
                    // statement never carries a placeholder without a value, nor a value without a
                    // placeholder.
                    oracleParam = new List<OracleParameter>();
                    // Comma-wrapping both sides turns the substring test into an exact
                    // list-membership test. For example, ProcedureIDS "3,15" becomes ",3,15,";
                    // FlowProcedureID 15 becomes ",15," and is found, while 5 becomes ",5," and is
                    // not, even though "5" occurs inside "15".
                    if (!string.IsNullOrEmpty(inProductionEntity[0].ProcedureIDS))
                    {
                        sqlSel += "AND instr(','||:ProcedureIDS||',',','||inp.FlowProcedureID||',')>0 ";
                        oracleParam.Add(new OracleParameter(":ProcedureIDS", OracleDbType.NVarchar2, inProductionEntity[0].ProcedureIDS, ParameterDirection.Input));
                    }
                    // Both bounds are inclusive, and EndCompleteDate is bound whenever a start
                    // date is present. With no start date, rows from any completion time are
                    // copied.
                    if (inProductionEntity[0].StartCompleteDate != null)
                    {
                        sqlSel += " AND inp.ProcedureTime >= :Createdate AND inp.ProcedureTime <= :EndDate ";
                        oracleParam.Add(new OracleParameter(":Createdate", OracleDbType.Date, inProductionEntity[0].StartCompleteDate, ParameterDirection.Input));
                        oracleParam.Add(new OracleParameter(":EndDate", OracleDbType.Date, inProductionEntity[0].EndCompleteDate, ParameterDirection.Input));
                    }
                    // GoodsCodeList is matched against inp.GoodsID with the same comma-wrapped
                    // membership test, so it must hold goods IDs separated by commas, not goods
                    // codes.
                    if (!string.IsNullOrEmpty(inProductionEntity[0].GoodsCodeList))
                    {

                        sqlSel += "AND instr(','||:GoodsIDS||',',','||inp.GoodsID||',')>0 ";
                        oracleParam.Add(new OracleParameter(":GoodsIDS", OracleDbType.NVarchar2, inProductionEntity[0].GoodsCodeList, ParameterDirection.Input));
                    }
                    // instr(...)=1 is a prefix match on the goods type code: "01" selects types
                    // "01" and "0102" but not "1001". Types nested under the given code are
                    // therefore included.
                    if (!string.IsNullOrEmpty(inProductionEntity[0].GoodsTypeCode))
                    {
                        sqlSel += "AND instr(gt.goodstypecode, :GoodsTypeCode)=1 ";
                        oracleParam.Add(new OracleParameter(":GoodsTypeCode", OracleDbType.NVarchar2, inProductionEntity[0].GoodsTypeCode, ParameterDirection.Input));
                    }
                    // The fixed parameters are added after the optional ones, so the list order
                    // varies with which filters are active; this is consistent only if parameters
                    // are bound by name.
                    oracleParam.Add(new OracleParameter(":InCheckedID", OracleDbType.Int32, inchecked, ParameterDirection.Input));
                    oracleParam.Add(new OracleParameter(":InCheckedNo", OracleDbType.Varchar2, InCheckedNo, ParameterDirection.Input));
                    oracleParam.Add(new OracleParameter(":AccountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input));
                    oracleParam.Add(new OracleParameter(":CreateUserID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input));
                    oracleParam.Add(new OracleParameter(":UpdateUserID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input));
                    // Adds one count per copied detail row. If the filters match nothing, this
                    // adds 0 and the bill header alone keeps the total above zero.
                    result += db.ExecuteNonQuery(sqlSel, oracleParam.ToArray());

                    // Each inspector row is saved against the new bill; rows whose userid is
                    // DBNull are skipped, while a row with a userid but no userCode is still
                    // inserted.
                    foreach (DataRow dr in inProductionEntity[0].UserTable.Rows)
                    {
                        if (dr["userid"] != System.DBNull.Value)
                        {
                            sqlSel = @" Insert into tp_pm_incheckeduser
                             (
                                incheckedid,
                                userCode,
                                userid
                              )
                               values
                                 (
                                :inchecked,
                                :userCode,
                                :userid
                              )
                              ";
                            OracleParameter[] oraPara = new OracleParameter[] { 
                            new OracleParameter(":inchecked", OracleDbType.Int32, inchecked, ParameterDirection.Input),
                                new OracleParameter(":userCode", OracleDbType.NVarchar2, dr["userCode"], ParameterDirection.Input),
                                  new OracleParameter(":userid", OracleDbType.Int32, dr["userid"], ParameterDirection.Input)
                                };
                            // Each inspector insert adds 1 to the total, so the returned value
                            // counts the header, detail and inspector rows together.
                            result += db.ExecuteNonQuery(sqlSel, oraPara);
                        }
                    }

                }
                else
                {

                    // Edit mode reuses ReworkProcedureID as the bill ID. Only the header's name,
                    // remarks and updating user change; the detail rows already on the bill are
                    // left untouched.
                    string sqlUpd = "Update TP_PM_InChecked set Incheckname=:Incheckname,Remarks=:Remarks,updateuserid=:updateuserid where InCheckedID=:InCheckedID";
                    OracleParameter[] oraPara = new OracleParameter[]{
                       new OracleParameter(":InCheckedID", OracleDbType.Int32, inProductionEntity[0].ReworkProcedureID, ParameterDirection.Input),
                       new OracleParameter(":Incheckname", OracleDbType.NVarchar2, inProductionEntity[0].CompleteProcedureName, ParameterDirection.Input),
                       new OracleParameter(":Remarks", OracleDbType.NVarchar2, remarks, ParameterDirection.Input),
                       new OracleParameter(":updateuserid", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input)};
                    // Unlike the new-bill path, this assignment resets the total to the header
                    // update count, which is 0 when no bill has that ID.
                    result = db.ExecuteNonQuery(sqlUpd, oraPara);

                    // The inspector list is replaced rather than merged: every existing row for
                    // the bill is deleted here and the current UserTable is inserted below, all
                    // inside the same transaction.
                    string sqlDel = "delete from  tp_pm_incheckeduser  where InCheckedID=:InCheckedID";
                    oraPara = new OracleParameter[]{
                       new OracleParameter(":InCheckedID", OracleDbType.Int32, inProductionEntity[0].ReworkProcedureID, ParameterDirection.Input)};
                    result = result + db.ExecuteNonQuery(sqlDel, oraPara);

                    foreach (DataRow dr in inProductionEntity[0].UserTable.Rows)
                    {
                        // DBNull.ToString() returns an empty string, so this skips rows where
                        // either column is null or empty. That is stricter than the new-bill
                        // branch, which only checks userid.
                        if (string.IsNullOrEmpty(dr["userCode"].ToString()) || string.IsNullOrEmpty(dr["userid"].ToString()))
                        {
                            continue;
                        }
                        sqlUpd = @" Insert into tp_pm_incheckeduser
                             (
                                incheckedid,
                                userCode,
                                userid
                              )
                               values
                                 (
                                :inchecked,
                                :userCode,
                                :userid
                              )
                              ";
                        oraPara = new OracleParameter[] { 
                                new OracleParameter(":inchecked", OracleDbType.Int32, inProductionEntity[0].ReworkProcedureID, ParameterDirection.Input),
                                new OracleParameter(":userCode", OracleDbType.NVarchar2, dr["userCode"], ParameterDirection.Input),
                                  new OracleParameter(":userid", OracleDbType.Int32, dr["userid"], ParameterDirection.Input)
                                };
                        // In edit mode the total is update count plus deleted rows plus inserted
                        // rows; it reaches 0, and triggers a rollback, only when the bill was not
                        // found and there were no inspectors to delete or add.
                        result = result + db.ExecuteNonQuery(sqlUpd, oraPara);
                    }
                }

                // The commit or rollback decision depends only on the summed row count, not on
                // which branch ran.
                if (result == 0)
                {
                    db.Rollback();
                    db.Disconnect();
                }
                else
                {
                    db.Commit();
                    db.Disconnect();
                }
            }
            catch (Exception ex)
            {
                // Rollback is attempted only on an open connection. An exception thrown before
                // db.Connect(), such as from GetAccountDate or from indexing an empty array, skips
                // it, and the exception is rethrown to the caller.
                if (db.ConnState == ConnectionState.Open)
                {
                    db.Rollback();
                    db.Disconnect();
                }
                throw ex;
            }
            finally
            {
                // Closes a connection still open after an exception thrown during rollback or
                // commit; after the normal paths above it has already been closed.
                if (db.ConnState == ConnectionState.Open) db.Disconnect();
            }

            return result;
        }

        /// <summary>
        /// 完工送检保存方法
        /// </summary>
        public static int UpdateInChecked(int InCheckedID, string BarCode, SUserInfo sUserInfo)
        {
            // Holds the status returned to the caller: 10 means the barcode was added to the bill
            // as a failed check, 1 means a listed barcode was marked as passed, and negative
            // values are refusals decided before any write.
            int result = 0;

            IDBTransaction db = ClsDbFactory.CreateDBTransaction(Brisalin.LANLEVO.PRD.Basics.DataAccess.DataBaseType.OracleDataBase, DataManager.ConnectionString);

            try
            {
                //通过函数的方式 处理条码多余的空格，以及验证条码是否是已取消的，预留扫描的不是标签，是条码 需确认 orderno 属于此车间;当前节点可以操作则返回可用的barcode，全部都为空则返回单号已取消
                string sql = "select FUN_CMN_GetBarCode(:barcode,null,:accountid) From DUAL";
                OracleParameter[] oraPara = new OracleParameter[] 
                    { 
                        new OracleParameter(":barcode", OracleDbType.Varchar2, BarCode, ParameterDirection.Input),
                        new OracleParameter(":accountid", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input)
                    };


                BarCode = db.GetSqlResultToStr(sql, oraPara);


                //判断条码是否在在产表中存在
                sql = "select 1 from TP_PM_InProduction where barcode=:barcode";
                oraPara = new OracleParameter[] 
                    { 
                        new OracleParameter(":barcode", OracleDbType.NVarchar2, BarCode, ParameterDirection.Input)
                    };
                // A barcode no longer in TP_PM_InProduction is refused with -2. This early return
                // happens before any write, and the finally block closes the connection.
                DataSet ds = db.GetSqlResultToDs(sql, oraPara);
                if (ds != null && ds.Tables[0].Rows.Count == 0)
                {
                    result = -2;
                    return result;
                }

                //判断条码是否存在已经成功送检的条码。送检状态 0、单据建立默认值  1、送检成功  2、送检失败
                sql = "select InCheckedFlag,CHECKEDUSERID as Userid from TP_PM_InCheckedDetail where InCheckedID=:InCheckedID and BarCode=:BarCode and Valueflag=1";
                oraPara = new OracleParameter[] 
                    { 
                        new OracleParameter(":InCheckedID", OracleDbType.Int32, InCheckedID, ParameterDirection.Input),
                        new OracleParameter(":BarCode", OracleDbType.NVarchar2, BarCode, ParameterDirection.Input)
                    };
                // Looks up the barcode's active row (Valueflag=1) on this bill, together with its
                // check flag and the ID of the user who checked it. The two cases below depend on
                // whether such a row exists.
                ds = db.GetSqlResultToDs(sql, oraPara);
                if (ds != null && ds.Tables[0].Rows.Count == 0)
                {
                    #region 条码不存在 从在产表中直接导入
                    //不存在则查询TP_PM_InChecked单号，TP_PM_InCheckedDetail新增一行
                    sql = "select InCheckedNo from TP_PM_InChecked where InCheckedID=:InCheckedID";
                    oraPara = new OracleParameter[]{
                        new OracleParameter(":InCheckedID", OracleDbType.Int32, InCheckedID, ParameterDirection.Input)};
                    // Reads the bill number so the new detail row carries it. If no bill has this
                    // ID, Rows[0] throws; the exception leads to a rollback and is rethrown.
                    ds = db.GetSqlResultToDs(sql, oraPara);
                    string inCheckedNo = ds.Tables[0].Rows[0]["InCheckedNo"].ToString();

                    // Copies the barcode's in-production row onto the bill and stamps it as
                    // checked now by the current user. Its flag comes from the CheckFail parameter
                    // bound below, so a barcode that was not listed on the bill is recorded as a
                    // failed check.
                    sql = @"
                       insert into TP_PM_InCheckedDetail
                        (
                            InCheckedID,
                            BarCode,
                            InCheckedNo,
                            ProductionLineID,
                            ProductionLineCode,
                            ProductionLineName,
                            ProcedureID,
                            ProcedureTime,
                            ProcedureModel,
                            ModelType,
                            DefectFlag,
                            ReworkProcedureID,
                            IsPublicBody,
                            IsReFire,
                            SpecialRepairFlag,
                            GoodsLevelID,
                            GoodsLevelTypeID,
                            GoodsID,
                            GoodsCode,
                            GoodsName,
                            UserID,
                            GroutingDailyID,
                            GroutingDailyDetailID,
                            GroutingDate,
                            GroutingLineID,
                            GroutingLineCode,
                            GroutingLineName,
                            GMouldTypeID,
                            CanManyTimes,
                            GroutingLineDetailID,
                            GroutingMouldCode,
                            MouldCode,
                            GroutingUserID,
                            GroutingUserCode,
                            GroutingNum,
                            Remarks,
                            KilnID,
                            KilnCode,
                            KilnName,
                            KilnCarID,
                            KilnCarCode,
                            KilnCarName,
                            KilnCarBatchNo,
                            KilnCarPosition,
                            AccountID,
                            CreateUserID,
                            UpdateUserID,
                            InCheckedFlag,
                            CheckedDate,
                            CheckedUserID,
                            logoid
                        )
                       select 
                            :InCheckedID,
                            BarCode,
                            :InCheckedNo,
                            ProductionLineID,
                            ProductionLineCode,
                            ProductionLineName,
                            ProcedureID,
                            ProcedureTime,
                            ProcedureModel,
                            ModelType,
                            DefectFlag,
                            ReworkProcedureID,
                            IsPublicBody,
                            IsReFire,
                            SpecialRepairFlag,
                            GoodsLevelID,
                            GoodsLevelTypeID,
                            GoodsID,
                            GoodsCode,
                            GoodsName,
                            UserID,
                            GroutingDailyID,
                            GroutingDailyDetailID,
                            GroutingDate,
                            GroutingLineID,
                            GroutingLineCode,
                            GroutingLineName,
                            GMouldTypeID,
                            CanManyTimes,
                            GroutingLineDetailID,
                            GroutingMouldCode,
                            MouldCode,
                            GroutingUserID,
                            GroutingUserCode,
                            GroutingNum,
                            Remarks,
                            KilnID,
                            KilnCode,
                            KilnName,
                            KilnCarID,
                            KilnCarCode,
                            KilnCarName,
                            KilnCarBatchNo,
                            KilnCarPosition,
                            :AccountID,
                            :CreateUserID,
                            :UpdateUserID,
                            :InCheckedFlag,
                            sysdate,
                            :CheckedUserID,
                            logoid
                       from TP_PM_InProduction where 1=1 
                      ";
                    List<OracleParameter> oracleParam = new List<OracleParameter>();
                    // BarCode is comma-wrapped like a list, so a single barcode without commas
                    // matches only the identical barcode value.
                    sql += "AND instr(','||:barcode||',',','||TP_PM_InProduction.barcode||',')>0 ";
                    oracleParam.Add(new OracleParameter(":InCheckedID", OracleDbType.Int32, InCheckedID, ParameterDirection.Input));
                    oracleParam.Add(new OracleParameter(":InCheckedNo", OracleDbType.Varchar2, inCheckedNo, ParameterDirection.Input));
                    oracleParam.Add(new OracleParameter(":barcode", OracleDbType.NVarchar2, BarCode, ParameterDirection.Input));
                    oracleParam.Add(new OracleParameter(":AccountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input));
                    oracleParam.Add(new OracleParameter(":CreateUserID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input));
                    oracleParam.Add(new OracleParameter(":UpdateUserID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input));
                    // GetHashCode on the enum value supplies the number stored as InCheckedFlag
                    // for a failed check.
                    oracleParam.Add(new OracleParameter(":InCheckedFlag", OracleDbType.Int32, Constant.InCheckedFlag.CheckFail.GetHashCode(), ParameterDirection.Input));
                    oracleParam.Add(new OracleParameter(":CheckedUserID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input));

                    result += db.ExecuteNonQuery(sql, oracleParam.ToArray());

                    // The insert count is overwritten with 10, so this path always reaches the
                    // commit branch below and reports 10 regardless of how many rows were
                    // inserted.
                    result = 10;
                    #endregion
                }
                else
                {
                    //送检状态 0、单据建立默认值  1、送检成功  2、送检失败
                    int InCheckedFlag = Convert.ToInt32(ds.Tables[0].Rows[0]["InCheckedFlag"]);
                    // Already passed: -22 if a different user checked it, -24 if the current user
                    // did. The method returns before any write.
                    if (InCheckedFlag == (int)Constant.InCheckedFlag.CheckSuccess)
                    {
                        // Convert.ToInt32 throws on a DBNull CheckedUserID; the exception leads to
                        // a rollback and is rethrown.
                        if (Convert.ToInt32(ds.Tables[0].Rows[0]["Userid"]) != sUserInfo.UserID)
                        {
                            result = -22;
                        }
                        else
                        {
                            result = -24;
                        }
                        return result;
                    }
                    // Already failed: -23 if a different user checked it, -25 if the current user
                    // did. The method also returns before any write.
                    if (InCheckedFlag == (int)Constant.InCheckedFlag.CheckFail)
                    {
                        if (Convert.ToInt32(ds.Tables[0].Rows[0]["Userid"]) != sUserInfo.UserID)
                        {
                            result = -23;
                        }
                        else
                        { 
                            result = -25;
                        } 
                        return result;
                    }

                    #region 条码已存在则更新送检状态
                    // Marks the row as passed, stamps the check time and checker, and repeats the
                    // NewBill condition in the WHERE clause, so a row whose flag changed after the
                    // read above is not overwritten.
                    sql = "update TP_PM_InCheckedDetail set InCheckedFlag=:InCheckedFlag,CheckedDate=sysdate,CheckedUserID=:CheckedUserID,UpdateUserID=:UpdateUserID where InCheckedID=:InCheckedID and  BarCode=:BarCode and InCheckedFlag=:whereInCheckedFlag";
                    oraPara = new OracleParameter[]{
                        new OracleParameter(":CheckedUserID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                        new OracleParameter(":InCheckedFlag", OracleDbType.Int32, Constant.InCheckedFlag.CheckSuccess, ParameterDirection.Input),
                        new OracleParameter(":InCheckedID", OracleDbType.Int32, InCheckedID, ParameterDirection.Input),
                        new OracleParameter(":BarCode", OracleDbType.NVarchar2, BarCode, ParameterDirection.Input),
                        new OracleParameter(":whereInCheckedFlag", OracleDbType.Int32, Constant.InCheckedFlag.NewBill, ParameterDirection.Input),
                        new OracleParameter(":UpdateUserID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                    };

                    // The update count is replaced with 1 on the next line, so the transaction
                    // commits and reports 1 even when the update matched no row.
                    result = db.ExecuteNonQuery(sql, oraPara);

                    result = 1;
                    #endregion
                }

                // On every path that reaches here, result is 10 or 1 and the rollback branch is
                // not taken; the negative codes have already returned.
                if (result == 0)
                {
                    db.Rollback();
                    db.Disconnect();
                }
                else
                {
                    db.Commit();
                    db.Disconnect();
                }
            }
            catch (Exception ex)
            {
                // Same cleanup as in SaveInChecked: roll back only on an open connection, then
                // rethrow.
                if (db.ConnState == ConnectionState.Open)
                {
                    db.Rollback();
                    db.Disconnect();
                }
                throw ex;
            }
            finally
            {
                // Early returns (-2, -22 to -25) pass through here without an explicit commit or
                // rollback; the connection is closed only if it is still open.
                if (db.ConnState == ConnectionState.Open) db.Disconnect();
            }

            return result;
        }




        /// <summary>
        /// 作废送检单
        /// </summary>
        public static int DisableInChecked(int InCheckedID, SUserInfo sUserInfo)
        {

            // Number of header rows voided: 1 on success, 0 when the bill does not exist or is
            // already void.
            int result = 0;
            IDBTransaction db = ClsDbFactory.CreateDBTransaction(Brisalin.LANLEVO.PRD.Basics.DataAccess.DataBaseType.OracleDataBase, DataManager.ConnectionString);

            try
            {

                //作废送检单
                string sql = "update TP_PM_InChecked set valueflag='0', updateuserid=:updateuserid where InCheckedID=:InCheckedID and valueflag='1'";
                OracleParameter[] oraPara = new OracleParameter[] { 
                    new OracleParameter(":InCheckedID", OracleDbType.Int32, InCheckedID, ParameterDirection.Input),
                    new OracleParameter(":updateuserid", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input)                
                };

                // This single statement's row count drives both the commit or rollback decision
                // and the return value.
                result = db.ExecuteNonQuery(sql, oraPara);

                // A count of 0 rolls back the empty transaction, so the caller can read 0 as
                // "nothing voided".
                if (result == 0)
                {
                    db.Rollback();
                    db.Disconnect();
                }
                else
                {
                    db.Commit();
                    db.Disconnect();
                }
            }
            catch (Exception ex)
            {
                // Same cleanup as the methods above: roll back only on an open connection, then
                // rethrow.
                if (db.ConnState == ConnectionState.Open)
                {
                    db.Rollback();
                    db.Disconnect();
                }
                throw ex;
            }
            finally
            {
                // Closes the connection if an exception left it open.
                if (db.ConnState == ConnectionState.Open) db.Disconnect();
            }

            return result;
        }

    }

}
