/*
 * Reads and writes production orders and the finished-product handover state in Oracle. Each
 * public method creates its own IDBTransaction through ClsDbFactory and runs parameterised SQL on
 * it. It commits only when validation passed and the write touched rows, and rolls back otherwise.
 * Outcomes come back in ServiceResultEntity.Result: 1 or a row count on success, and negative
 * codes with a Chinese message for rejected input. Handover lives in the FH* columns of
 * TP_PM_FinishedProduct: saving fills them, cancelling archives them to TP_PM_FHUndo and clears
 * them, and changing rewrites only FHOrderID. Two private helpers run barcode checks on a caller's
 * transaction for undoing the semi-check and return null or an error message.
 */
using System;
using System.Data;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using System.Drawing.Imaging;
using System.Data.SqlClient;
using Oracle.DataAccess.Client;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    /// <summary>
    /// 生产管理模块的数据库逻辑层
    /// </summary>
    public partial class PMModuleLogicDAL
    {
        #region 订单生产控制
        #region 保存生产订单
        /// <summary>
        /// Inserts the order when order.OrderID is 0 and otherwise updates the row with that ID, in
        /// one transaction. Result holds the affected row count (1 normally, 0 when nothing was
        /// written and the work was rolled back), or -1 with a message when the order number is
        /// already used.
        /// </summary>
        public static ServiceResultEntity SaveOrder(OrderEntity order, SUserInfo sUserInfo)
        {
            ServiceResultEntity serviceResultEntity = new ServiceResultEntity();
            int count = 0;
            // The transaction object belongs to this call only. Every exit path below either
            // commits or rolls back, then disconnects.
            IDBTransaction oracleTrConn = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                string strSql = string.Empty;
                OracleParameter[] parameters = null;
                DataSet ds = null;
                //判断单号是否重复
                strSql = "select OrderID from TP_PM_Order where OrderNo=:OrderNo and AccountID=:AccountID";
                // Uniqueness is scoped to the caller's account, so the same OrderNo under another
                // AccountID does not conflict.
                parameters = new OracleParameter[]{
                    new OracleParameter(":OrderNo",OracleDbType.Varchar2,order.OrderNo,ParameterDirection.Input),
                    new OracleParameter(":AccountID",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input)
                };
                ds = oracleTrConn.GetSqlResultToDs(strSql, parameters);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    // Only the first matching row is compared. For example, editing order 7 while
                    // keeping its own number finds row 7 and passes. A new order (OrderID 0), or
                    // an edit whose number belongs to order 9, is rejected.
                    if (order.OrderID == 0 || order.OrderID != Convert.ToInt32(ds.Tables[0].Rows[0]["OrderID"]))
                    {
                        // The rejection path rolls back and disconnects itself before returning,
                        // so the finally guard has nothing left to do.
                        count = -1;
                        oracleTrConn.Rollback();
                        oracleTrConn.Disconnect();
                        serviceResultEntity.Result = count;
                        serviceResultEntity.Message = "系统存在相同的生产订单号！";
                        return serviceResultEntity;
                    }
                }
                if (order.OrderID == 0)
                {
                    //插入订单
                    string strNewOrderID = "SELECT SEQ_PM_Order_OrderID.NEXTVAL FROM dual";
                    // The ID is drawn from the sequence before the insert so it can be bound
                    // explicitly. If the scalar does not parse as an int, int.Parse throws and
                    // control goes to the catch block.
                    int newOrderID = int.Parse(oracleTrConn.GetSqlResultToStr(strNewOrderID, null));
                    // CreateTime and UpdateTime both come from the database's sysdate, not the
                    // client clock.
                    strSql = @"Insert into TP_PM_Order
                            (
                                OrderID,
                                OrderNo,
                                OrderDate,
                                Remarks,
                                AccountID,
                                ValueFlag,
                                CreateTime,
                                CreateUserID,
                                UpdateTime,
                                UpdateUserID
                            )
                            Values
                            (
                                :OrderID,
                                :OrderNo,
                                :OrderDate,
                                :Remarks,
                                :AccountID,
                                :ValueFlag,
                                sysdate,
                                :CreateUserID,
                                sysdate,
                                :UpdateUserID
                            )";
                    parameters = new OracleParameter[]{
                        new OracleParameter(":OrderID",OracleDbType.Int32, newOrderID,ParameterDirection.Input),
                        new OracleParameter(":OrderNo",OracleDbType.Varchar2,order.OrderNo,ParameterDirection.Input),
                        new OracleParameter(":OrderDate",OracleDbType.Date,order.OrderDate,ParameterDirection.Input),
                        new OracleParameter(":Remarks",OracleDbType.Varchar2,order.Remarks,ParameterDirection.Input),
                        new OracleParameter(":ValueFlag",OracleDbType.Int32,order.ValueFlag,ParameterDirection.Input),
                        new OracleParameter(":CreateUserID",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input),
                        new OracleParameter(":UpdateUserID",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input),
                        new OracleParameter(":AccountID",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input)
                    };
                    // count becomes the number of inserted rows, which is 1 when the insert
                    // succeeds.
                    count = count + oracleTrConn.ExecuteNonQuery(strSql, parameters);
                }
                else
                {
                    //修改
                    strSql = @"Update TP_PM_Order
                            set 
                                OrderNo=:OrderNo,
                                OrderDate=:OrderDate,
                                Remarks=:Remarks,
                                ValueFlag=:ValueFlag,
                                UpdateUserID=:UpdateUserID
                            where OrderID=:OrderID
                           ";
                    // The update is keyed on OrderID alone. OrderNo has already been checked
                    // against the account's other orders above.
                    parameters = new OracleParameter[]{
                        new OracleParameter(":OrderID",OracleDbType.Int32, order.OrderID,ParameterDirection.Input),
                        new OracleParameter(":OrderNo",OracleDbType.Varchar2,order.OrderNo,ParameterDirection.Input),
                        new OracleParameter(":OrderDate",OracleDbType.Date,order.OrderDate,ParameterDirection.Input),
                        new OracleParameter(":Remarks",OracleDbType.Varchar2,order.Remarks,ParameterDirection.Input),
                        new OracleParameter(":ValueFlag",OracleDbType.Int32,order.ValueFlag,ParameterDirection.Input),
                        new OracleParameter(":UpdateUserID",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input)
                    };
                    count = count + oracleTrConn.ExecuteNonQuery(strSql, parameters);

                }
                // An update whose OrderID matches no row leaves count at 0. The work is rolled
                // back and Result 0 is returned with no message.
                if (count <= 0)
                {
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                }
                else
                {
                    oracleTrConn.Commit();
                    oracleTrConn.Disconnect();
                }
            }
            catch (Exception ex)
            {
                // Rollback is attempted only while the connection is still open. The exception
                // then propagates to the caller.
                if (oracleTrConn.ConnState == System.Data.ConnectionState.Open)
                {
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                }
                throw ex;
            }
            finally
            {
                // This is a last guard that disconnects if any path left the connection open.
                if (oracleTrConn.ConnState == System.Data.ConnectionState.Open)
                    oracleTrConn.Disconnect();
            }
            serviceResultEntity.Result = count;
            return serviceResultEntity;
        }
        #endregion

        #region 修改订单的锁定状态
        /// <summary>
        /// Writes only ValueFlag and UpdateUserID for the given OrderID. Result is 1 when the order
        /// exists and 0 when no row matched, in which case the work is rolled back. There is no
        /// finally block, so each branch and the catch disconnect explicitly.
        /// </summary>
        public static ServiceResultEntity ChangeOrderFlag(OrderEntity order, SUserInfo sUserInfo)
        {
            ServiceResultEntity serviceResultEntity = new ServiceResultEntity();
            int count = 0;
            IDBTransaction oracleTrConn = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                string strSql = string.Empty;
                OracleParameter[] parameters = null;
                strSql = @"Update TP_PM_Order
                            set 
                                ValueFlag=:ValueFlag,
                                UpdateUserID=:UpdateUserID
                            where OrderID=:OrderID
                           ";
                parameters = new OracleParameter[]{
                        new OracleParameter(":ValueFlag",OracleDbType.Int32,order.ValueFlag,ParameterDirection.Input),
                        new OracleParameter(":UpdateUserID",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input),
                        new OracleParameter(":OrderID",OracleDbType.Int32, order.OrderID,ParameterDirection.Input)
                    };
                // The row count decides between commit and rollback just below.
                count = count + oracleTrConn.ExecuteNonQuery(strSql, parameters);
                if (count <= 0)
                {
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                }
                else
                {
                    oracleTrConn.Commit();
                    oracleTrConn.Disconnect();
                }
            }
            catch (Exception ex)
            {
                if (oracleTrConn.ConnState == System.Data.ConnectionState.Open)
                {
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                }
                throw ex;
            }
            serviceResultEntity.Result = count;
            return serviceResultEntity;
        }
        #endregion
        #endregion

        #region 成品交接
        #region 保存成品交接
        /// <summary>
        /// Marks every barcode in dtData (column "barcode") as handed over to orderid by the
        /// current user. This is all-or-nothing. The first barcode that is not a finished product
        /// (-1) or is already handed over (-2) stops the loop, and everything is rolled back,
        /// including updates already made for earlier rows. An empty table skips the loop and
        /// commits with Result 1.
        /// </summary>
        public static ServiceResultEntity SaveFinishedHandover(int orderid, DataTable dtData, SUserInfo sUserInfo)
        {
            ServiceResultEntity serviceResultEntity = new ServiceResultEntity();
            IDBTransaction oracleTrConn = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                string strSql = string.Empty;
                OracleParameter[] parameters = null;
                DataSet ds = null;
                // Connect is called explicitly here before the first query of the loop.
                oracleTrConn.Connect();
                // result is set to true only by a validation failure. After the loop it selects
                // rollback over commit.
                bool result = false;
                // One GUID is generated per call and written as FHBatchNo on every row, so
                // products handed over together share a batch number that differs from every other
                // call.
                string dtFHTime = Guid.NewGuid().ToString();
                for (int i = 0; i < dtData.Rows.Count; i++)
                {
                    // The lookup runs inside the same transaction as the earlier updates. A
                    // barcode listed twice in dtData therefore sees the FHUserCode written by its
                    // first occurrence and triggers -2, as long as the user's code is non-empty.
                    strSql = "select FHUserCode,GoodsCode,GoodsID from TP_PM_FinishedProduct where Barcode=:Barcode";
                    parameters = new OracleParameter[]{
                        new OracleParameter(":Barcode",OracleDbType.Varchar2,dtData.Rows[i]["barcode"].ToString(),ParameterDirection.Input)
                        };
                    ds = oracleTrConn.GetSqlResultToDs(strSql, parameters);
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        // Handover state is judged by FHUserCode alone: NULL or an empty value
                        // means the product has not been handed over yet.
                        string fH = ds.Tables[0].Rows[0]["FHUserCode"].ToString();
                        if (!string.IsNullOrEmpty(fH))
                        {
                            serviceResultEntity.Result = -2;
                            serviceResultEntity.Message = "此产品【" + dtData.Rows[i]["barcode"].ToString() + "】已交接，不能再次进行交接";
                            result = true;
                            break;
                        }
                    }
                    else
                    {
                        // A barcode with no TP_PM_FinishedProduct row is rejected with -1.
                        serviceResultEntity.Result = -1;
                        serviceResultEntity.Message = "此产品【" + dtData.Rows[i]["barcode"].ToString() + "】不是产成品";
                        result = true;
                        break;
                    }
                    //更改标识信息
                    strSql = @"update TP_PM_FinishedProduct
                            set FHUserID=:FHUserID,
                                FHUserCode=:FHUserCode,
                                FHBatchNo=:FHBatchNo,
                                FHTime=sysdate,
                                FHOrderID=:FHOrderID,
                                UpdateUserID=:UpdateUserID
                            where Barcode=:Barcode";
                    // FHTime is set by sysdate in the SQL. FHOrderID ties the product to the order
                    // passed in.
                    parameters = new OracleParameter[]{
                        new OracleParameter(":Barcode",OracleDbType.Varchar2,dtData.Rows[i]["barcode"].ToString(),ParameterDirection.Input),
                        new OracleParameter(":FHUserID",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input),
                        new OracleParameter(":UpdateUserID",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input),
                        new OracleParameter(":FHUserCode",OracleDbType.Varchar2,sUserInfo.UserCode,ParameterDirection.Input),
                        new OracleParameter(":FHBatchNo",OracleDbType.Varchar2,dtFHTime,ParameterDirection.Input),
                        new OracleParameter(":FHOrderID",OracleDbType.Int32,orderid,ParameterDirection.Input),
                     };
                    // The affected row count is not checked here. The select above has already
                    // confirmed the barcode row exists.
                    oracleTrConn.ExecuteNonQuery(strSql, parameters);
                }
                if (result)
                {
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                }
                else
                {
                    // Result 1 is set only on this path. The failure paths keep the -1 or -2 set
                    // inside the loop.
                    serviceResultEntity.Result = 1;
                    oracleTrConn.Commit();
                    oracleTrConn.Disconnect();
                }
            }
            catch (Exception ex)
            {
                if (oracleTrConn.ConnState == System.Data.ConnectionState.Open)
                {
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                }
                throw ex;
            }
            finally
            {
                if (oracleTrConn.ConnState == System.Data.ConnectionState.Open)
                    oracleTrConn.Disconnect();
            }

            return serviceResultEntity;
        }
        #endregion

        #region 取消成品交接
        /// <summary>
        /// Reverses the handover of one barcode. It validates the barcode, copies the current
        /// handover fields into TP_PM_FHUndo, flags an SAP undo when the barcode is already in the
        /// SAP table, then clears the FH columns. Returns 1 on success, -1 if not handed over, and
        /// -2 if the barcode is not a finished product or is unknown. When the final update touches
        /// no row, it rolls back and returns without setting Result.
        /// </summary>
        public static ServiceResultEntity SaveCancelFinishedHandoverByBarcode(string barcode, SUserInfo sUserInfo)
        {
            IDBTransaction oracleTrConn = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                // The validation returns below exit with the transaction still open. The finally
                // block rolls that back.
                ServiceResultEntity result = new ServiceResultEntity();
                //检查条码是否已经交接
                string strSqlFinish = @"select
                                FHUserID,
                                FHUserCode,
                                GoodsID,
                                GoodsCode,
                                GoodsName
                                from TP_PM_FinishedProduct
                                where BarCode=:BarCode";
                OracleParameter[] parametersFinish = new OracleParameter[]{
                        new OracleParameter(":BarCode",OracleDbType.NVarchar2,barcode,ParameterDirection.Input)
                        };
                DataSet dsFinish = oracleTrConn.GetSqlResultToDs(strSqlFinish, parametersFinish);
                if (dsFinish != null && dsFinish.Tables[0].Rows.Count > 0)
                {
                    //已经完成交接
                    string fH = dsFinish.Tables[0].Rows[0]["FHUserCode"].ToString();
                    // An empty FHUserCode means there is no handover to cancel, so -1 is returned.
                    if (string.IsNullOrEmpty(fH))
                    {
                        result.Result = -1;
                        result.Message = "此产品【" + barcode + "】未交接，不能进行该操作";
                        return result;
                    }
                }
                else
                {
                    // -2 covers two cases that differ only in their message: the barcode exists in
                    // TP_PM_GroutingDailyDetail but is not a finished product, or it exists in
                    // neither table.
                    result.Result = -2;
                    strSqlFinish = "select GoodsCode from TP_PM_GroutingDailyDetail where BarCode=:BarCode";
                    // The same parameter array is reused because both queries bind only :BarCode.
                    dsFinish = oracleTrConn.GetSqlResultToDs(strSqlFinish, parametersFinish);
                    if (dsFinish != null && dsFinish.Tables[0].Rows.Count > 0)
                    {
                        result.Message = "此产品【" + barcode + "】不是产成品，不能进行该操作";
                    }
                    else
                    {
                        result.Message = "此条码【" + barcode + "】无效，不能进行该操作";
                    }
                    return result;
                }

                string strSql = string.Empty;
                OracleParameter[] parameters = null;

                //把信息插入撤销历史表
                strSql = @"INSERT INTO TP_PM_FHUndo
  (GroutingDailyDetailID
  ,GoodsLevelTypeID
  ,FHUserID
  ,FHUserCode
  ,FHBatchNo
  ,FHTime
  ,FHOrderID
  ,OnlyCode
  ,FINISHEDLOADBATCHNO
  ,AccountID
  ,CreateUserID)
  SELECT t.groutingdailydetailid
        ,t.GoodsLevelTypeID
        ,t.fhuserid
        ,t.fhusercode
        ,t.fhbatchno
        ,t.fhtime
        ,t.FHOrderID
        ,t.onlycode
        ,t.FINISHEDLOADBATCHNO
        ,t.AccountID
        ,:UpdateUserID
    FROM TP_PM_FinishedProduct t
   WHERE t.barcode = :BarCode";
                // The archive must be taken before the clearing update below. Run afterwards, it
                // would copy nulls instead of the old user, batch, time and order. CreateUserID
                // records who performed the undo.
                parameters = new OracleParameter[]{
                                    new OracleParameter(":BarCode",OracleDbType.NVarchar2,barcode,ParameterDirection.Input),
                                    new OracleParameter(":UpdateUserID",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input)
                                    };
                int countInsert = oracleTrConn.ExecuteNonQuery(strSql, parameters);

                //如果已经上传SAP则更改SAP上传为撤销待上传
                string strJudgeSelect = @"select count(*) from tsap_landetra_FinishedProduct t where t.barcode = :BarCode and rownum=1";
                OracleParameter[] paraOldJudgeSelect = new OracleParameter[]{
                                    new OracleParameter(":BarCode",OracleDbType.NVarchar2,barcode,ParameterDirection.Input)
                                    };
                // count(*) combined with rownum=1 yields only 0 or 1, so this is an existence
                // test.
                int SelectResultCount = Convert.ToInt32(oracleTrConn.GetSqlResultToObj(strJudgeSelect, paraOldJudgeSelect));
                if (SelectResultCount > 0)
                {
                    // Marks the grouting detail row with SAPFHUndoFlag '1' so the undo can be sent
                    // to SAP. The same array is reused since only :BarCode is bound.
                    string strChangeGodesInspect = @"update tp_pm_groutingdailydetail set SAPFHUndoFlag = '1' where barcode=:BarCode";
                    oracleTrConn.ExecuteNonQuery(strChangeGodesInspect, paraOldJudgeSelect);
                }
                // This reuses the array built for the archive insert, which binds :BarCode and
                // :UpdateUserID. FINISHEDLOADBATCHNO is cleared here along with the FH fields.
                strSql = @"Update TP_PM_FinishedProduct 
                        set FHUserID=null,
                            FHUserCode=null,
                            FHBatchNo=null,
                            FHTime=null,
                            FHOrderID=null,FINISHEDLOADBATCHNO=null,
                            UpdateUserID=:UpdateUserID
                            where BarCode=:BarCode";
                int count = oracleTrConn.ExecuteNonQuery(strSql, parameters);
                // With no row updated, the rollback also discards the archive row and the SAP flag
                // written earlier in this transaction.
                if (count == 0)
                {
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                }
                else
                {
                    result.Result = 1;
                    oracleTrConn.Commit();
                    oracleTrConn.Disconnect();
                }
                return result;
            }
            catch (Exception ex)
            {
                // The catch only rethrows. Cleanup of a failed or abandoned transaction is left to
                // the finally block.
                throw ex;
            }
            finally
            {
                // This covers the early validation returns and any exception. Whatever is still
                // open is rolled back and disconnected.
                if (oracleTrConn.ConnState == System.Data.ConnectionState.Open)
                {
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                }
            }

        }
        #endregion

        #region 修改成品交接单
        /// <summary>
        /// Moves an already handed-over barcode to another order by rewriting only FHOrderID. The
        /// user, time and batch number of the handover stay unchanged. Validation and result codes
        /// match the cancel method: -1 not handed over, -2 not a finished product or unknown, 1
        /// success.
        /// </summary>
        public static ServiceResultEntity SaveChangeFinishedHandoverByBarcode(string barcode, int orderid, SUserInfo sUserInfo)
        {
            IDBTransaction oracleTrConn = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                ServiceResultEntity result = new ServiceResultEntity();
                //检查条码是否已经交接
                string strSqlFinish = @"select
                                FHUserID,
                                FHUserCode,
                                GoodsID,
                                GoodsCode,
                                GoodsName
                                from TP_PM_FinishedProduct
                                where BarCode=:BarCode";
                OracleParameter[] parametersFinish = new OracleParameter[]{
                        new OracleParameter(":BarCode",OracleDbType.NVarchar2,barcode,ParameterDirection.Input)
                        };
                DataSet dsFinish = oracleTrConn.GetSqlResultToDs(strSqlFinish, parametersFinish);
                if (dsFinish != null && dsFinish.Tables[0].Rows.Count > 0)
                {
                    //已经完成交接
                    string fH = dsFinish.Tables[0].Rows[0]["FHUserCode"].ToString();
                    // Only a handed-over product can be reassigned. An empty FHUserCode returns
                    // -1.
                    if (string.IsNullOrEmpty(fH))
                    {
                        result.Result = -1;
                        result.Message = "此产品【" + barcode + "】未交接，不能进行该操作";
                        return result;
                    }
                }
                else
                {
                    // -2 is set before the second lookup. The message then tells a non-finished
                    // product apart from an unknown barcode.
                    result.Result = -2;
                    strSqlFinish = "select GoodsCode from TP_PM_GroutingDailyDetail where BarCode=:BarCode";
                    dsFinish = oracleTrConn.GetSqlResultToDs(strSqlFinish, parametersFinish);
                    if (dsFinish != null && dsFinish.Tables[0].Rows.Count > 0)
                    {
                        result.Message = "此产品【" + barcode + "】不是产成品，不能进行该操作";
                    }
                    else
                    {
                        result.Message = "此条码【" + barcode + "】无效，不能进行该操作";
                    }
                    return result;
                }

                string strSql = string.Empty;
                OracleParameter[] parameters = null;

                strSql = @"Update TP_PM_FinishedProduct 
                        set 
                            FHOrderID=:FHOrderID,
                            UpdateUserID=:UpdateUserID
                            where BarCode=:BarCode";
                parameters = new OracleParameter[]{
                    new OracleParameter(":BarCode",OracleDbType.NVarchar2,barcode,ParameterDirection.Input),
                        new OracleParameter(":UpdateUserID",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input),
                        new OracleParameter(":FHOrderID",OracleDbType.Int32,orderid,ParameterDirection.Input)
                    };
                // Zero rows updated leads to a rollback with no Result set. Otherwise Result 1 is
                // set and the change is committed.
                int count = oracleTrConn.ExecuteNonQuery(strSql, parameters);
                if (count == 0)
                {
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                }
                else
                {
                    result.Result = 1;
                    oracleTrConn.Commit();
                    oracleTrConn.Disconnect();
                }
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The validation returns above leave the transaction open, and this block rolls it
                // back and disconnects.
                if (oracleTrConn.ConnState == System.Data.ConnectionState.Open)
                {
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                }
            }

        }
        #endregion
        #endregion

        #region 撤销总半检
        /// <summary>
        /// Runs on the caller's transaction and never commits or rolls back. Returns null when
        /// TP_PM_InProductionTrash has a row for the barcode with GoodsLevelTypeID 14 and a
        /// non-null SemiCheckID. Otherwise returns a message saying the barcode is not in the
        /// in-production recycle bin.
        /// </summary>
        private static string CheckBarcodeByCancelReSemiCheckNoPass(IDBTransaction oracleTrConn, string barcode, SUserInfo sUserInfo)
        {
            try
            {
                //判断条码是否存在
                OracleParameter[] parasResult = new OracleParameter[]{
                    new OracleParameter(":barcode",OracleDbType.Varchar2,barcode,ParameterDirection.Input)
                    };
                string strSqlBarcode = @"
                            select 1 from TP_PM_InProductionTrash where barcode=:barcode and GoodsLevelTypeID=14 and SemiCheckID is not null
                            ";
                DataSet dsResult = oracleTrConn.GetSqlResultToDs(strSqlBarcode, parasResult);
                // The message is returned only when the DataSet exists and is empty. A null
                // DataSet also falls through to null.
                if (dsResult != null && dsResult.Tables[0].Rows.Count == 0)
                {
                    return "条码[" + barcode + "]不在在产回收站中";
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Also uses the caller's transaction. Reads the barcode's TP_PM_InProduction row and
        /// returns the message for the first failed check, in this order: scrap pending approval,
        /// placed on a kiln car, rework flag 1, rework flag 2, missing SemiCheckID. Returns null
        /// when every check passes.
        /// </summary>
        private static string CheckBarcodeByCancelReSemiCheckPass(IDBTransaction oracleTrConn, string barcode, SUserInfo sUserInfo)
        {
            try
            {
                //判断条码是否存在
                OracleParameter[] parasResult = new OracleParameter[]{
                    new OracleParameter(":barcode",OracleDbType.Varchar2,barcode,ParameterDirection.Input)
                    };
                string strSqlBarcode = @"
                            select InScrapFlag,
                                    KilnCarID,
                                    KilnCarName,
                                    IsReworkFlag,
                                    SemiCheckID from TP_PM_InProduction where barcode=:barcode
                            ";
                DataSet dsResult = oracleTrConn.GetSqlResultToDs(strSqlBarcode, parasResult);
                if (dsResult != null && dsResult.Tables[0].Rows.Count > 0)
                {
                    // Flags are compared as strings after ToString, so only the exact text "1"
                    // counts as pending scrap.
                    if (dsResult.Tables[0].Rows[0]["InScrapFlag"].ToString() == "1")
                    {
                        return "条码[" + barcode + "]已经报损待审批";
                    }
                    // Any non-empty KilnCarID rejects the barcode. The message names the car from
                    // KilnCarName.
                    if (!string.IsNullOrEmpty(dsResult.Tables[0].Rows[0]["KilnCarID"].ToString()))
                    {
                        return "条码[" + barcode + "]已经在窑车[" + dsResult.Tables[0].Rows[0]["KilnCarName"].ToString() + "]";
                    }
                    // IsReworkFlag values 1 and 2 are rejected with different messages. Any other
                    // value, including empty, passes.
                    if (dsResult.Tables[0].Rows[0]["IsReworkFlag"].ToString() == "1")
                    {
                        return "条码[" + barcode + "]是半检返工状态";
                    }
                    if (dsResult.Tables[0].Rows[0]["IsReworkFlag"].ToString() == "2")
                    {
                        return "条码[" + barcode + "]是半检返修状态";
                    }
                    // An empty SemiCheckID is taken to mean the barcode has gone through another
                    // operation since the semi-check, so it cannot be undone.
                    if (string.IsNullOrEmpty(dsResult.Tables[0].Rows[0]["SemiCheckID"].ToString()))
                    {
                        return "条码[" + barcode + "]已经做过其他操作，不能撤销";
                    }
                }
                else
                {
                    // Without a TP_PM_InProduction row, the barcode is reported as not in the
                    // production flow.
                    return "条码[" + barcode + "]不在在产流程";
                }
                return null;
            }
            catch (Exception ex)
            {
                // Exceptions go back to the caller, which owns the transaction and its rollback.
                throw ex;
            }
        }
        #endregion
    }
}
