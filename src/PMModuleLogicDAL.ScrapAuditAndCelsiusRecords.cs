/*
 * Writes scrap-audit results and temperature/humidity records to an Oracle database, one
 * transaction per public call. Every method creates its own transaction from the shared connection
 * string, connects, runs parameterised statements, then commits and disconnects. On an exception
 * it rolls back and rethrows, and a finally block closes any connection still open. The scrap
 * audit chains several statements on one transaction, so later steps can undo the first update.
 * The temperature record methods take new record IDs from a sequence before inserting. Deletion
 * only flags a record rather than removing it.
 */
using System;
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
        /// 个人审核报废品信息。从ServerDAL 移表过来
        /// </summary>
        /// <param name="spEntity">报废审核信息</param>
        /// <param name="userInfo">操作人信息</param>
        public static int AuditScrapProduct(ScrapProductEntity spEntity, SUserInfo userInfo)
        {
            // count keeps the row count of the audit update and is the value returned on a normal
            // commit; num is overwritten by each later statement and only the last value is
            // tested.
            int count = 0;
            int num = 0;
            // The audit update, trash insert, delete and fallback update all run on this one
            // transaction, so a rollback undoes every step together.
            IDBTransaction trans = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                trans.Connect();

                StringBuilder commandSql = new StringBuilder();              
                commandSql.Append("update TP_PM_ScrapProduct");
                commandSql.Append(" set AuditStatus=:AuditStatus,");
                commandSql.Append(" Auditor=:Auditor,");
                commandSql.Append(" AuditDate=:AuditDate,");
                commandSql.Append(" AuditOpinion=:AuditOpinion,");
                commandSql.Append(" UpdateUserID=:UpdateUserID");
                // The stored OPTimeStamp must equal the one the caller read, so a row changed by
                // someone else since then matches nothing and the update affects 0 rows.
                commandSql.Append(" where ScrapProductID=:ScrapProductID and OPTimeStamp=:OPTimeStamp");

                #region 配置参数
                OracleParameter[] parameters = new OracleParameter[] 
                { 
                      new OracleParameter(":AuditStatus", OracleDbType.Int32, spEntity.AuditStatus, ParameterDirection.Input)
                    , new OracleParameter(":Auditor", OracleDbType.Int32, spEntity.Auditor, ParameterDirection.Input)
                    , new OracleParameter(":AuditDate", OracleDbType.Date, spEntity.AuditlDate, ParameterDirection.Input)
                    , new OracleParameter(":AuditOpinion", OracleDbType.NVarchar2, spEntity.AuditOpinion, ParameterDirection.Input)
                    , new OracleParameter(":UpdateUserID", OracleDbType.NVarchar2, userInfo.UserID, ParameterDirection.Input)
                    , new OracleParameter(":ScrapProductID", OracleDbType.NVarchar2, spEntity.ScrapProductID, ParameterDirection.Input)
                    , new OracleParameter(":OPTimeStamp", OracleDbType.TimeStamp, spEntity.OPTimeStamp, ParameterDirection.Input)
                };

                #endregion

                // Normally 1, since ScrapProductID together with the timestamp selects at most the
                // row being audited.
                count = trans.ExecuteNonQuery(commandSql.ToString(), parameters);

                // Zero rows means the ID is unknown or the timestamp is stale; -500 is returned as
                // a separate code so the caller can tell this apart from the 0 returned further
                // down, and nothing else is run.
                if (count == 0)
                {
                    trans.Rollback();
                    trans.Disconnect();
                    return -500;
                }


                // Status 1 takes the approval path: the piece is copied out of work in progress
                // and then removed from it.
                if (spEntity.AuditStatus == 1)//报废品确认后，将不适合生产记录至不良品箱
                {
                    // Copies the TP_PM_InProduction row for the barcode column by column into the
                    // trash table, replacing only the goods level fields with the audit's values
                    // and the creator and updater with the current user; if no row has that
                    // barcode, nothing is inserted.
                    string inSql = @"insert into TP_PM_InProductionTrash
                                    (
                                        BarCode,
                                        ProductionLineID,
                                        ProductionLineCode,
                                        ProductionLineName,
                                        ProcedureModel,
                                        ModelType,
                                        DefectFlag,
                                        ReworkProcedureID,
                                        IsPublicBody,
                                        IsReFire,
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
                                        ValueFlag,
                                        CreateUserID,
                                        UpdateUserID,
                                        SpecialRepairflag,
                                        FlowProcedureID,
                                        FlowProcedureTime,
                                        ProcedureID,
                                        ProcedureTime,
                                        ProductionDataID,logoid, ISREWORKFLAG, SEMICHECKID
                                    )
                                    select
                                        BarCode,
                                        ProductionLineID,
                                        ProductionLineCode,
                                        ProductionLineName,
                                        ProcedureModel,
                                        ModelType,
                                        DefectFlag,
                                        ReworkProcedureID,
                                        IsPublicBody,
                                        IsReFire,
                                        :GoodsLevelID,
                                        :GoodsLevelTypeID,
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
                                        ValueFlag,
                                        :CreateUserID,
                                        :UpdateUserID,
                                        SpecialRepairflag,
                                        FlowProcedureID,
                                        FlowProcedureTime,
                                        ProcedureID,
                                        ProcedureTime,
                                        ProductionDataID,logoid, ISREWORKFLAG, SEMICHECKID
                                        from TP_PM_InProduction
                                        where barcode=:BarCode";

                    OracleParameter[] inParameters = new OracleParameter[] 
                { 
                      new OracleParameter(":CreateUserID", OracleDbType.Int32, userInfo.UserID, ParameterDirection.Input)
                    ,new OracleParameter(":UpdateUserID", OracleDbType.Int32, userInfo.UserID, ParameterDirection.Input)
                    , new OracleParameter(":GoodsLevelID", OracleDbType.Int32, spEntity.GoodsLevelID, ParameterDirection.Input)
                    , new OracleParameter(":GoodsLevelTypeID", OracleDbType.Int32, spEntity.GoodsLevelTypeID, ParameterDirection.Input)
                    , new OracleParameter(":BarCode", OracleDbType.Varchar2, spEntity.BarCode, ParameterDirection.Input)
                };

                    // The insert count is not checked here; num is reassigned by the delete
                    // straight after.
                    num = trans.ExecuteNonQuery(inSql, inParameters);

                    // The builder is cleared and reused so the delete text is not appended to the
                    // earlier update text.
                    commandSql.Clear();
                    commandSql.Append("Delete from TP_PM_InProduction where BarCode=:BarCode");
                    // The copy must run before this delete, because the insert selects its data
                    // from the very row removed here.
                    num = trans.ExecuteNonQuery(commandSql.ToString(), new OracleParameter[] { new OracleParameter(":BarCode", OracleDbType.Varchar2, spEntity.BarCode, ParameterDirection.Input) });

                    // num is 0 when the barcode had no work-in-progress row; the finished-product
                    // row with that barcode is then marked with ValueFlag 0, and num becomes that
                    // update's count.
                    if (num == 0)//没有删除成功就做删除数据型数据处理----暂时无用
                    {
                        commandSql.Clear();
                        commandSql.Append("Update TP_PM_FinishedProduct set ValueFlag = 0 where BarCode=:BarCode");
                        num = trans.ExecuteNonQuery(commandSql.ToString(), new OracleParameter[] { new OracleParameter(":BarCode", OracleDbType.Varchar2, spEntity.BarCode, ParameterDirection.Input) });
                    }
                }

                // Any status other than 1 resets the scrap flag on the work-in-progress row; its
                // row count is ignored, so a missing row does not stop the commit.
                if (spEntity.AuditStatus != 1)//若审核不同意则修改HR表中报废字段为0
                {
                    commandSql.Clear();
                    commandSql.Append("update  TP_PM_InProduction set inscrapflag='0' where BarCode=:BarCode");
                    trans.ExecuteNonQuery(commandSql.ToString(), new OracleParameter[] { new OracleParameter(":BarCode", OracleDbType.Varchar2, spEntity.BarCode, ParameterDirection.Input) });
                }
  
                // For an approval, num is 0 only when the barcode was found in neither the
                // work-in-progress nor the finished-product table. In that case the audit update
                // and the trash insert are both undone, and 0 is returned because nothing was
                // persisted.
                if (spEntity.AuditStatus == 1 && num == 0)
                {
                    trans.Rollback();
                    trans.Disconnect();
                    return 0;
                }
                else
                {
                    // The return value is count from the audit update, not num. Example: an
                    // approval whose barcode is in work in progress gives count 1 and num 1, so
                    // the method commits and returns 1. A rejection never meets the status 1
                    // condition, so it always reaches this branch.
                    trans.Commit();
                    trans.Disconnect();
                    return count;
                }
            }
            catch (Exception ex)
            {
                // Rollback is tried only while the connection is open; if Connect itself failed
                // there is nothing to undo, and the original exception is still rethrown.
                if (trans.ConnState == ConnectionState.Open)
                {
                    trans.Rollback();
                    trans.Disconnect();
                }
                throw ex;
            }
            finally
            {
                // Runs after every return and throw; the explicit Disconnect calls above normally
                // leave the state closed, so this only catches a connection left open.
                if (trans.ConnState == ConnectionState.Open)
                    trans.Disconnect();
            }
        }

    /// <summary>
    /// 新增温湿度记录
    /// </summary>
    /// <param name="crEntity">crEntity</param>
    /// <param name="userInfo">操作人信息</param>
    /// <returns>影响的行数</returns>
          public static int AddCelsiusRecord(CelsiusRecordEntity crEntity, SUserInfo userInfo)
          {
              // Holds the insert's row count, which is returned to the caller.
              int count = 0;

              IDBTransaction trans = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
              try
              {
                  trans.Connect();

                  StringBuilder commandSql = new StringBuilder();
                  commandSql.Clear();
                  // The sequence value is fetched in its own statement so the new RecordID is
                  // known before the insert; Oracle does not roll back sequence values, so a
                  // failed insert leaves a gap in the IDs.
                  commandSql.Append("select SEQ_MST_Thermometer_ID.nextval from dual");

                  // The scalar comes back as a string and is converted to int; a value outside the
                  // Int32 range would throw and trigger the rollback.
                  int recordid = Convert.ToInt32(trans.GetSqlResultToStr(commandSql.ToString()));

                  commandSql.Clear();
                  // RecorderID, CreateUserID and UpdateUserID are all the current user, and
                  // AccountID comes from the user info rather than the entity.
                  commandSql.Append(@"Insert into TP_PM_CelsiusRecord
                               (RecordID,ThermometerID,RecorderID,RecordDate,Celsius,Humidity,
                                Remarks,AccountID,CreateUserID,UpdateUserID)
                               Values
                               (:RecordID,:ThermometerID,:RecorderID,:RecordDate,:Celsius,:Humidity,
                                :Remarks,:AccountID,:CreateUserID,:UpdateUserID)");

                  #region 配置参数
                  OracleParameter[] parameters = new OracleParameter[] 
                { 
                      new OracleParameter(":RecordID", OracleDbType.Int32, recordid, ParameterDirection.Input)
                    , new OracleParameter(":ThermometerID", OracleDbType.Int32, crEntity.ThermometerID, ParameterDirection.Input)
                    , new OracleParameter(":RecorderID", OracleDbType.Int32, userInfo.UserID, ParameterDirection.Input)
                    , new OracleParameter(":RecordDate", OracleDbType.Date, crEntity.RecordDate, ParameterDirection.Input)
                    , new OracleParameter(":Celsius", OracleDbType.Decimal, crEntity.Celsius, ParameterDirection.Input)
                    , new OracleParameter(":Humidity", OracleDbType.Decimal, crEntity.Humidity, ParameterDirection.Input)
                    , new OracleParameter(":Remarks", OracleDbType.Varchar2, crEntity.Remarks, ParameterDirection.Input)
                    , new OracleParameter(":AccountID", OracleDbType.Int32, userInfo.AccountID, ParameterDirection.Input)
                    , new OracleParameter(":CreateUserID", OracleDbType.Int32, userInfo.UserID, ParameterDirection.Input)
                    , new OracleParameter(":UpdateUserID", OracleDbType.Int32, userInfo.UserID, ParameterDirection.Input)
                };
                  #endregion

                  // Normally 1 for a single-row VALUES insert.
                  count = trans.ExecuteNonQuery(commandSql.ToString(), parameters);

                  // Commit is required for the insert to persist; the connection is then closed
                  // before returning.
                  trans.Commit();
                  trans.Disconnect();
                  return count;
              }
              catch (Exception ex)
              {
                  if (trans.ConnState == ConnectionState.Open)
                  {
                      trans.Rollback();
                      trans.Disconnect();
                  }
                  throw ex;
              }
              finally
              {
                  if (trans.ConnState == ConnectionState.Open)
                      trans.Disconnect();
              }
          }

        /// <summary>
        /// 更改1条温湿度记录
        /// </summary>
        /// <param name="crEntity">crEntity</param>
        /// <param name="userInfo">操作人信息</param>
        /// <returns>影响的行数</returns>
        public static int UpdateCelsiusRecord(CelsiusRecordEntity crEntity, SUserInfo userInfo)
        {
            // Returned unchanged, so 0 means no record had the given ID.
            int count = 0;

            IDBTransaction trans = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                trans.Connect();

                StringBuilder commandSql = new StringBuilder();
                // Only date, readings, remarks and updater change; thermometer, recorder and
                // account stay as inserted. The WHERE clause matches RecordId alone, so a record
                // flagged ValueFlag '0' by DeleteCelsiusRecord is updated as well.
                commandSql.Append(@"Update TP_PM_CelsiusRecord
                                Set RecordDate = :RecordDate,
                                Celsius = :Celsius,
                                Humidity = :Humidity,
                                Remarks = :Remarks,
                                UpdateUserID = :UpdateUserID
                                Where RecordId = :RecordID");

                #region 配置参数
                OracleParameter[] parameters = new OracleParameter[] 
                { 
                      new OracleParameter(":RecordDate", OracleDbType.Date, crEntity.RecordDate, ParameterDirection.Input)
                    , new OracleParameter(":Celsius", OracleDbType.Decimal, crEntity.Celsius, ParameterDirection.Input)
                    , new OracleParameter(":Humidity", OracleDbType.Decimal, crEntity.Humidity, ParameterDirection.Input)
                    , new OracleParameter(":Remarks", OracleDbType.Varchar2, crEntity.Remarks, ParameterDirection.Input)
                    , new OracleParameter(":UpdateUserID", OracleDbType.Int32, userInfo.UserID, ParameterDirection.Input)
                    , new OracleParameter(":RecordID", OracleDbType.Int32, crEntity.RecordID, ParameterDirection.Input)
                };
                #endregion

                // A missing RecordID gives 0 here; the method still commits and returns 0 instead
                // of raising an error.
                count = trans.ExecuteNonQuery(commandSql.ToString(), parameters);

                trans.Commit();
                trans.Disconnect();
                return count;
            }
            catch (Exception ex)
            {
                if (trans.ConnState == ConnectionState.Open)
                {
                    trans.Rollback();
                    trans.Disconnect();
                }
                throw ex;
            }
            finally
            {
                if (trans.ConnState == ConnectionState.Open)
                    trans.Disconnect();
            }
        }

        /// <summary>
        /// 修改温湿度记录
        /// </summary>
        /// <param name="RecordTime">统一时间</param>
        /// <param name="dtCelsius">温湿度记录</param>
        /// <param name="userInfo">操作人信息</param>
        /// <returns>影响的行数</returns>
        public static int EditCelsiusRecord(DateTime RecordTime, DataTable dtCelsius, SUserInfo userInfo)
        {
            // Accumulates the rows affected across every inserted and updated DataRow in the
            // table.
            int count = 0;

            // All rows share this one transaction, so a failure on any row rolls back the rows
            // already written in this call.
            IDBTransaction trans = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                trans.Connect();

                StringBuilder commandSql = new StringBuilder();

                //插入和更新
                foreach (DataRow dr in dtCelsius.Rows)
                {
                    // Cleared at the start of each row so no SQL text carries over from the
                    // previous iteration.
                    commandSql.Clear();
               
                    // Only Added rows are inserted and only Modified rows are updated; rows in any
                    // other state, such as Unchanged or Deleted, are passed over. Example: 2
                    // added, 1 modified and 4 unchanged rows run 3 statements and return 3.
                    if (dr.RowState == DataRowState.Added)
                    {
                        commandSql.Append(@"select SEQ_MST_Thermometer_ID.nextval from dual");

                        // A fresh sequence value is drawn for each added row, so one table can
                        // consume several IDs in a single call.
                        int recordid = Convert.ToInt32(trans.GetSqlResultToStr(commandSql.ToString()));

                        commandSql.Clear();
                        commandSql.Append(@"Insert into TP_PM_CelsiusRecord
                               (RecordID,ThermometerID,RecorderID,RecordDate,Celsius,Humidity,
                                Remarks,AccountID,CreateUserID,UpdateUserID)
                               Values
                               (:RecordID,:ThermometerID,:RecorderID,:RecordDate,:Celsius,:Humidity,
                                :Remarks,:AccountID,:CreateUserID,:UpdateUserID)");

                        #region 配置参数
                        // Every row gets the shared RecordTime instead of its own date. DBNull
                        // readings are stored as 0, while a DBNull remark is passed through as is.
                        OracleParameter[] parameters = new OracleParameter[] 
                        { 
                              new OracleParameter(":RecordID", OracleDbType.Int32, recordid, ParameterDirection.Input)
                            , new OracleParameter(":ThermometerID", OracleDbType.Int32, dr["ThermometerID"], ParameterDirection.Input)
                            , new OracleParameter(":RecorderID", OracleDbType.Int32, userInfo.UserID, ParameterDirection.Input)
                            , new OracleParameter(":RecordDate", OracleDbType.Date, RecordTime, ParameterDirection.Input)
                            , new OracleParameter(":Celsius", OracleDbType.Decimal, dr["Celsius"] == DBNull.Value ? 0 : dr["Celsius"], ParameterDirection.Input)
                            , new OracleParameter(":Humidity", OracleDbType.Decimal, dr["Humidity"] == DBNull.Value ? 0 : dr["Humidity"], ParameterDirection.Input)
                            , new OracleParameter(":Remarks", OracleDbType.Varchar2, dr["Remarks"], ParameterDirection.Input)
                            , new OracleParameter(":AccountID", OracleDbType.Int32, userInfo.AccountID, ParameterDirection.Input)
                            , new OracleParameter(":CreateUserID", OracleDbType.Int32, userInfo.UserID, ParameterDirection.Input)
                            , new OracleParameter(":UpdateUserID", OracleDbType.Int32, userInfo.UserID, ParameterDirection.Input)
                        };
                        #endregion

                        count += trans.ExecuteNonQuery(commandSql.ToString(), parameters);
                    }
                    else if (dr.RowState == DataRowState.Modified)
                    {
                        // The update is keyed by the row's own RecordID column and also overwrites
                        // the record's date with the shared RecordTime.
                        commandSql.Append(@"Update TP_PM_CelsiusRecord
                                Set RecordDate = :RecordDate,
                                Celsius = :Celsius,
                                Humidity = :Humidity,
                                Remarks = :Remarks,
                                UpdateUserID = :UpdateUserID
                                Where RecordId = :RecordID");

                        #region 配置参数
                        OracleParameter[] parameters = new OracleParameter[] 
                        { 
                              new OracleParameter(":RecordDate", OracleDbType.Date, RecordTime, ParameterDirection.Input)
                            , new OracleParameter(":Celsius", OracleDbType.Decimal, dr["Celsius"] == DBNull.Value ? 0 : dr["Celsius"], ParameterDirection.Input)
                            , new OracleParameter(":Humidity", OracleDbType.Decimal, dr["Humidity"] == DBNull.Value ? 0 : dr["Humidity"], ParameterDirection.Input)
                            , new OracleParameter(":Remarks", OracleDbType.Varchar2, dr["Remarks"], ParameterDirection.Input)
                            , new OracleParameter(":UpdateUserID", OracleDbType.Int32, userInfo.UserID, ParameterDirection.Input)
                            , new OracleParameter(":RecordID", OracleDbType.Int32, dr["RecordID"], ParameterDirection.Input)
                        };
                        #endregion

                        count += trans.ExecuteNonQuery(commandSql.ToString(), parameters);
                    }
                    
                }


                // A single commit after the loop makes the whole table's changes visible at once;
                // an empty table commits nothing and returns 0.
                trans.Commit();
                trans.Disconnect();
                return count;
            }
            catch (Exception ex)
            {
                if (trans.ConnState == ConnectionState.Open)
                {
                    trans.Rollback();
                    trans.Disconnect();
                }
                throw ex;
            }
            finally
            {
                if (trans.ConnState == ConnectionState.Open)
                    trans.Disconnect();
            }
        }

        /// <summary>
        /// 删除温湿度记录
        /// </summary>
        /// <param name="recordID">温湿度记录编号</param>
        /// <param name="user">操作人</param>
        /// <returns>影响的行数</returns>
        public static int DeleteCelsiusRecord(int recordID, SUserInfo user)
        {
 
            IDBTransaction trans = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                trans.Connect();

                // A soft delete: the row stays in the table with ValueFlag set to '0' and is not
                // physically removed.
                string deleteCelsiusRecord = @"Update TP_PM_CelsiusRecord t  Set t.ValueFlag = '0' Where t.RecordId = :RecordID";

                OracleParameter[] parameters = new OracleParameter[] 
                { 
                      new OracleParameter(":RecordID", OracleDbType.Int32, recordID, ParameterDirection.Input)
                };

                // 0 when no record has the ID; the method still commits and returns that 0.
                int count = trans.ExecuteNonQuery(deleteCelsiusRecord, parameters);

                // There is no explicit Disconnect on this path; the finally block closes the
                // connection after the return.
                trans.Commit();

                return count;
            }
            catch (Exception ex)
            {
                // Undoes the flag update before the exception is rethrown; the finally block then
                // closes the connection.
                trans.Rollback();
                throw ex;
            }
            finally
            {
                // This is the only place the method closes its connection, on success and on
                // failure alike.
                if (trans.ConnState == ConnectionState.Open)
                {
                    trans.Disconnect();
                }
            }
        }
    }
}
