/*
 * Queries and checks production records in an Oracle database for one account: a filtered order
 * list, a filtered list of handed-over finished products, and the check run when a barcode is
 * scanned for handover or for cancelling one. The two list methods work the same way. Each opens
 * its own connection and starts from a base SELECT tied to the caller's AccountID. For every
 * filter that is set, it appends an AND clause with a matching named parameter. It returns the
 * DataSet only when its first table has rows, and null otherwise. FinishedHandoverBarcode resolves
 * the scanned code and walks a chain of lookups, each ending in a coded result; for a product
 * still in production it calls AddBarCodeMissingFinishedHandover on the same open connection to
 * record a missed scan point, and that helper leaves closing the connection to its caller.
 */
using System;
using System.Collections.Generic;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using System.Data;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using System.Data.Common;
using Oracle.DataAccess.Client;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    /// <summary>
    /// PM模块处理类
    /// </summary>
    public partial class PMModuleLogic
    {
        #region 注浆订单获取

        /// <summary>
        ///  注浆订单获取方法
        /// </summary>
        /// <param name="order"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static DataSet GetOrderList(OrderEntity order,SUserInfo sUserInfo)
        {
            // The connection is created before the try block so that finally can test its state
            // and close it. Each call builds its own connection and shares none between calls.
            IDBConnection oracleTrConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                // finally closes the connection only when ConnState reports Open, so an exception
                // thrown by Open itself still passes through finally without a second close.
                oracleTrConn.Open();

                // The account condition is always bound, so rows of other accounts never come
                // back. Optional parameters are added to this list in the same order as their
                // clauses are appended to the SQL text.
                List<OracleParameter> oraParamList = new List<OracleParameter>()
                {
                    new OracleParameter(":AccountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                };

                // The base query already ends with the AccountID condition, so each optional
                // filter below can simply be appended as an "AND ..." clause.
                string sqlStr = @"select 
                                    OrderID,
                                    OrderNo,
                                    OrderDate,
                                    Remarks,
                                    ValueFlag,
                                    CreateTime,
                                    UpdateTime
                                    from TP_PM_Order
                                    where AccountID=:AccountID
                                   ";

                // An OrderID of zero or less means no ID filter, so a default entity lists every
                // order of the account.
                if (order.OrderID>0)
                {
                    sqlStr += "  AND OrderID=:OrderID";

                    oraParamList.Add(new OracleParameter(":OrderID", OracleDbType.Int32, order.OrderID, ParameterDirection.Input));
                }

                // instr(...)>0 is a substring match rather than equality: a filter of "A12"
                // matches a stored OrderNo of "XA123". A null or empty filter skips the clause
                // entirely.
                if (!string.IsNullOrEmpty(order.OrderNo))
                {
                    sqlStr += "  AND instr(OrderNo,:OrderNo)>0";

                    oraParamList.Add(new OracleParameter(":OrderNo", OracleDbType.NVarchar2, order.OrderNo, ParameterDirection.Input));
                }

                // Both date bounds are inclusive and are compared with the full stored OrderDate
                // value. Either bound may be given without the other.
                if (order.OrderFromDate.HasValue)
                {
                    sqlStr += " AND OrderDate >= :OrderFromDate ";
                    oraParamList.Add(new OracleParameter(":OrderFromDate", OracleDbType.Date, order.OrderFromDate.Value, ParameterDirection.Input));
                }
                if (order.OrderToDate.HasValue)
                {
                    sqlStr += " AND OrderDate <= :OrderToDate ";
                    oraParamList.Add(new OracleParameter(":OrderToDate", OracleDbType.Date, order.OrderToDate.Value, ParameterDirection.Input));
                }

                // ValueFlagList is a comma-separated list, and wrapping both sides in commas turns
                // instr into an exact membership test. With a list of "0,1", the text searched is
                // ",0,1,"; a row with ValueFlag 1 looks for ",1," and is found, while ValueFlag 10
                // looks for ",10," and is not.
                if (!string.IsNullOrEmpty(order.ValueFlagList))
                {
                    sqlStr += " AND instr(','||:ValueFlag||',',','||ValueFlag||',')>0 ";
                    oraParamList.Add(new OracleParameter(":ValueFlag", OracleDbType.NVarchar2, order.ValueFlagList, ParameterDirection.Input));
                }

                // Remarks uses the same substring match as OrderNo.
                if (!string.IsNullOrEmpty(order.Remarks))
                {
                    sqlStr += "  AND instr(Remarks,:Remarks)>0";

                    oraParamList.Add(new OracleParameter(":Remarks", OracleDbType.NVarchar2, order.Remarks, ParameterDirection.Input));
                }

                // The parameter list is passed as an array in the order the parameters were added.
                DataSet ds = oracleTrConn.GetSqlResultToDs(sqlStr, oraParamList.ToArray());

                // An empty result is turned into null instead of an empty DataSet, so callers must
                // test for null. A non-null DataSet is expected to carry at least one table here.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    return ds;
                }

                return null;
            }
            catch (Exception ex)
            {
                // The exception is passed on to the caller, and finally still closes the
                // connection.
                throw ex;
            }
            finally
            {
                //判断数据库连接是否已经关闭
                if (oracleTrConn.ConnState == ConnectionState.Open)
                {
                    //关闭指定Oracle数据库连接。
                    oracleTrConn.Close();
                }
            }
        }
        #endregion

        /// <summary>
        /// 获取成品交接记录
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static DataSet GetFinishedHandover(SearchFinishedProductEntity entity, SUserInfo sUserInfo)
        {
            // Uses the same connection lifecycle as GetOrderList: a connection of its own, opened
            // here and closed in finally.
            IDBConnection oracleTrConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                oracleTrConn.Open();

                // The account condition binds to F.AccountID, the finished-product table, not to
                // the joined tables.
                List<OracleParameter> oraParamList = new List<OracleParameter>()
                {
                    new OracleParameter(":AccountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                };

                // Left joins keep every finished-product row even when its order, logo, grouting
                // detail or goods row is missing; those columns then come back null. "F.FHTime is
                // not null" limits the list to items that have a handover time. FinishedBarCode
                // prefers the stored outlabelcode; otherwise it concatenates the material code,
                // the account's workcode, the logo tagcode and the onlycode, and Oracle's ||
                // treats any null part as an empty string.
                string sqlStr = @"select 
                                    O.OrderNo,
                                    F.FHTime,
                                    F.FHUserCode,
                                    F.BarCode,
                                    F.GoodsCode,
                                    L.LogoName,
                                    F. GroutingUserCode,
                                    F.GroutingMouldCode,
                                    F.GroutingDate,
                                    G.DeliverTime,
                                    --(Goods.MaterialCode || L.tagcode || G.onlycode) as FinishedBarCode
                                    nvl(g.outlabelcode, Goods.MaterialCode || (select a.workcode from tp_mst_account a where a.accountid = g.accountid) || L.tagcode || G.onlycode) as FinishedBarCode
                                    from TP_PM_FinishedProduct  F
                                    left join TP_PM_Order  O 
                                    on F.FHOrderID=O.OrderID
                                    left join TP_MST_Logo L
                                    on F.LogoID=L.LogoID
                                    left join TP_PM_GroutingDailyDetail G
                                    on F.GroutingDailyDetailID=G.GroutingDailyDetailID
                                    left join TP_MST_Goods Goods 
                                    on F.GoodsID=Goods.GoodsID
                                    left join TP_MST_GoodsType GoodsType
                                    on Goods.GoodsTypeID=GoodsType.GoodsTypeID
                                    where F.AccountID=:AccountID and F.FHTime is not null
                                   ";

                // Comparing the nullable start time with null has the same effect as testing
                // HasValue.
                if (entity.FHTimeStart != null)
                {
                    sqlStr += " AND F.FHTime >= :FHTimeStart ";
                    oraParamList.Add(new OracleParameter(":FHTimeStart", OracleDbType.Date, entity.FHTimeStart.Value, ParameterDirection.Input));
                }

                if (entity.FHTimeEnd != null)
                {
                    // The end bound is pushed forward by 59 seconds so that an end time given to
                    // the minute covers that whole minute. For example, an end of 10:30:00 is
                    // bound as 10:30:59.
                    sqlStr += " AND F.FHTime <= :FHTimeEnd ";
                    oraParamList.Add(new OracleParameter(":FHTimeEnd", OracleDbType.Date, ((DateTime)entity.FHTimeEnd).AddSeconds(59), ParameterDirection.Input));
                }

                // The order number filter is a substring match against the joined order; rows
                // without an order never match it.
                if (!string.IsNullOrEmpty(entity.OrderNo))
                {
                    sqlStr += "  AND instr(O.OrderNo,:OrderNo)>0";

                    oraParamList.Add(new OracleParameter(":OrderNo", OracleDbType.NVarchar2, entity.OrderNo, ParameterDirection.Input));
                }
                if (!string.IsNullOrEmpty(entity.GoodsTypeCode))
                {
                    // "=1" makes this a prefix match. A code of "001" matches "001002" but not
                    // "002001".
                    sqlStr += "  AND instr(GoodsType.GoodsTypeCode,:GoodsTypeCode)=1";

                    oraParamList.Add(new OracleParameter(":GoodsTypeCode", OracleDbType.NVarchar2, entity.GoodsTypeCode, ParameterDirection.Input));
                }

                // GoodsModel is matched as a substring of Goods.GoodsCode, through a parameter
                // named GoodsCode.
                if (!string.IsNullOrEmpty(entity.GoodsModel))
                {
                    sqlStr += "  AND instr(Goods.GoodsCode,:GoodsCode)>0";

                    oraParamList.Add(new OracleParameter(":GoodsCode", OracleDbType.NVarchar2, entity.GoodsModel, ParameterDirection.Input));
                }

                // LogoIDS is a comma list tested with the same comma-wrapping technique as
                // ValueFlag. "3,5" matches logoid 5 but not 15.
                if (!string.IsNullOrEmpty(entity.LogoIDS))
                {
                    sqlStr += "  AND instr(','||:LogoIDS||',', ',' || L.logoid || ',') > 0";

                    oraParamList.Add(new OracleParameter(":LogoIDS", OracleDbType.Varchar2, entity.LogoIDS, ParameterDirection.Input));
                }

                // The handover user code is also a substring match.
                if (!string.IsNullOrEmpty(entity.FHUserCode))
                {
                    sqlStr += "  AND instr(F.FHUserCode,:FHUserCode)>0";

                    oraParamList.Add(new OracleParameter(":FHUserCode", OracleDbType.NVarchar2, entity.FHUserCode, ParameterDirection.Input));
                }

                // ORDER BY is appended after every filter, so the newest handovers come first. Any
                // new filter must be added before this line to keep the SQL valid.
                sqlStr += "  order by F.FHTime desc";

                // All parameters gathered so far are bound in one call.
                DataSet ds = oracleTrConn.GetSqlResultToDs(sqlStr, oraParamList.ToArray());

                // As in GetOrderList, an empty result is returned as null.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    return ds;
                }

                return null;
            }
            catch (Exception ex)
            {
                // The exception is passed on, and finally still closes the connection.
                throw ex;
            }
            finally
            {
                //判断数据库连接是否已经关闭
                if (oracleTrConn.ConnState == ConnectionState.Open)
                {
                    //关闭指定Oracle数据库连接。
                    oracleTrConn.Close();
                }
            }
        }

        /// <summary>
        /// 成品交接
        /// </summary>
        /// <param name="barcode"></param>
        /// <param name="sUserInfo"></param>
        /// <param name="handoverFlag">0成品交接，1取消交接</param>
        /// <returns></returns>
        public static ServiceResultEntity FinishedHandoverBarcode(string barcode, SUserInfo sUserInfo, int handoverFlag=0)
        {
            // The connection is opened here and closed in finally.
            // AddBarCodeMissingFinishedHandover is given this same connection and does not close
            // it.
            IDBConnection oracleTrConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                oracleTrConn.Open();
                // Result codes set below: 1 means success, with the rows in Data. -1 means the
                // handover state conflicts with the request. -2 means no grouting data was found.
                // -3 means the item is pending scrap. -4 means a missing scan point was recorded,
                // with the new MissID in OtherStatus. -5 means none was recorded (OtherStatus -1).
                // -6 means the item was trashed. -7 means it has not been delivered. -8 means the
                // barcode is invalid.
                ServiceResultEntity result = new ServiceResultEntity();

                // GroutingBarCode stays null when the function query returns no row, and becomes
                // an empty string when the function returns null. In both cases the
                // "BarCode=:BarCode" lookups below match no row.
                string GroutingBarCode = null;//注浆条码
                string FINISHEDLOADBATCHNO = null;

                // The database function maps the scanned value, for this account, to the barcode
                // that keys the production tables queried below. Its logic lives in the database,
                // not in this code.
                string sqlStr = "select FUN_CMN_GetBarCode(:barcode,null,:accountid) From DUAL";

                OracleParameter[] oraParams = new OracleParameter[]
                {
                    new OracleParameter(":barcode",OracleDbType.Varchar2, barcode, ParameterDirection.Input),
                    new OracleParameter(":accountid",OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                };

                // A select from DUAL yields one row, whose first column is the function's result.
                DataSet GetBarCodeDs = oracleTrConn.GetSqlResultToDs(sqlStr, oraParams);
                if (GetBarCodeDs != null && GetBarCodeDs.Tables[0].Rows.Count > 0)
                {
                    GroutingBarCode = GetBarCodeDs.Tables[0].Rows[0][0].ToString();
                }

                //判断是否已交接
                sqlStr = @"select
                                f.FHUserID,
                                f.FHUserCode,
                                f.GoodsID,
                                f.GoodsCode,
                                f.GoodsName,
                                f.BarCode, f.FINISHEDLOADBATCHNO
                                from TP_PM_FinishedProduct f 
                                where f.BarCode=:BarCode";

                // This one parameter array is reused by the in-production, trash and
                // grouting-detail lookups and by the final query. In the final query its value may
                // be switched to the batch number.
                oraParams = new OracleParameter[]
                {
                    new OracleParameter(":BarCode",OracleDbType.NVarchar2, GroutingBarCode, ParameterDirection.Input),
                };

                // Only the first matching finished-product row is examined below.
                DataSet dataSet = oracleTrConn.GetSqlResultToDs(sqlStr, oraParams);

                // A finished-product row exists, so its FHUserCode decides the state: a non-empty
                // code means the item was handed over.
                if (dataSet != null && dataSet.Tables[0].Rows.Count > 0) //TP_PM_FinishedProduct中找到记录
                {
                    // The load batch number is kept for the final query. A DBNull value becomes an
                    // empty string here.
                    FINISHEDLOADBATCHNO = dataSet.Tables[0].Rows[0]["FINISHEDLOADBATCHNO"].ToString();

                    // A DBNull FHUserCode becomes an empty string, so it counts as not handed
                    // over.
                    var FHUserCode= dataSet.Tables[0].Rows[0]["FHUserCode"].ToString();
                    // Flag 0 (hand over) rejects an item that is already handed over, and flag 1
                    // (cancel) rejects one that is not. Any other flag value passes both checks
                    // and goes on to the final query.
                    if (handoverFlag == 0 && !string.IsNullOrEmpty(FHUserCode))
                    {
                        result.Result = -1;
                        result.Message = "此产品【"+ barcode + "】已交接，不能进行该操作";
                        return result;
                    }
                    else if (handoverFlag == 1 && string.IsNullOrEmpty(FHUserCode))
                    {
                        result.Result = -1;
                        result.Message = "此产品【" + barcode + "】未交接，不能进行该操作";
                        return result;
                    }
                }
                else
                {
                    // There is no finished-product row. Only a handover request (flag 0) looks in
                    // the in-production table; a cancel request skips to the trash and delivery
                    // checks and can end no better than -8.
                    if (handoverFlag == 0) //交接时，如果不补记则提示错误
                    {
                        //判断条码是否为 产品列表中的产品
                        sqlStr = @"select I.InScrapFlag,P.procedureName,I.GoodsCode from TP_PM_InProduction I
                            left join tp_pc_procedure P
                            on I.flowprocedureid=P.procedureid
                            where I.BarCode=:BarCode";

                        // The shared parameter array is reused, so this lookup is also keyed by
                        // GroutingBarCode.
                        dataSet = oracleTrConn.GetSqlResultToDs(sqlStr, oraParams);

                        // Finding the item in production means it has not reached the finished
                        // stage yet.
                        if (dataSet != null && dataSet.Tables[0].Rows.Count > 0) //产品列表中找到
                        {
                            // The pending-scrap flag "1" stops processing before any missing-point
                            // record is attempted.
                            if (dataSet.Tables[0].Rows[0]["InScrapFlag"].ToString() == "1") //待审报废标志
                            {
                                result.Result = -3;
                                result.Message = "此产品【" + barcode + "】己待审报废，不能进行该操作";
                                return result;
                            }
                            else
                            {
                                // This runs on the same open connection. It returns the new MissID
                                // when it inserted a record, and 0 when it found no target step,
                                // no in-production row, or an existing open record for that miss
                                // point.
                                int missID = AddBarCodeMissingFinishedHandover(oracleTrConn,GroutingBarCode, sUserInfo);
                                // Both branches return the same message, naming the current
                                // procedure. Only Result and OtherStatus tell the caller whether a
                                // missing point was just recorded (-4) or not (-5).
                                if (missID > 0) //漏扫工序后补记成功
                                {
                                    result.Result = -4;
                                    result.OtherStatus = missID;
                                    // The procedure name comes from the left join, so it is empty
                                    // when the flow procedure has no matching row.
                                    result.Message = "此产品【" + barcode + "】当前工序为【" + dataSet.Tables[0].Rows[0]["procedureName"].ToString() + "】不是产成品，不能进行该操作";
                                    return result;
                                }
                                else
                                {
                                    result.Result = -5;
                                    result.OtherStatus = -1;
                                    result.Message = "此产品【" + barcode + "】当前工序为【" + dataSet.Tables[0].Rows[0]["procedureName"].ToString() + "】不是产成品，不能进行该操作";
                                    return result;
                                }
                            }
                        }
                    }

                    //不在产品列表中
                    //判断条码是否已经作为废坏处理
                    sqlStr = @"select GoodsCode from tp_pm_inproductiontrash where BarCode=:BarCode";

                    // Reached when a handover request finds no in-production row, or whenever a
                    // cancel request finds no finished-product row.
                    dataSet = oracleTrConn.GetSqlResultToDs(sqlStr, oraParams);

                    if (dataSet != null && dataSet.Tables[0].Rows.Count > 0) //废坏列表中找到
                    {
                        result.Result = -6;
                        result.Message = "此产品【" + barcode + "】已被废弃,不能进行该操作";
                        return result;
                    }

                    //判断条码是否已交坯
                    sqlStr = @"select GoodsCode from TP_PM_GroutingDailyDetail where BarCode=:BarCode and DeliverTime is null";

                    // A grouting-detail row with a null DeliverTime means the item has not been
                    // delivered yet, which gives -7.
                    dataSet = oracleTrConn.GetSqlResultToDs(sqlStr, oraParams);

                    if (dataSet != null && dataSet.Tables[0].Rows.Count > 0) //未交坯型不允许扫描
                    {
                        result.Result = -7;
                        result.Message = "此产品【" + barcode + "】还未交坯,不能进行该操作";
                        return result;
                    }

                    //其他情况，此条码不是坯型条码，提示错误
                    result.Result = -8;
                    // A code that matches none of the tables checked above is reported as invalid,
                    // with code -8.
                    result.Message = "此条码【" + barcode + "】为无效条码,不能进行该操作";
                    return result;
                }


                // The final query runs only for codes that have a finished-product row and passed
                // the state check. Its inner joins to logo, finished product and goods drop any
                // row missing one of them, which leads to -2. GoodsModel joins the material code
                // (falling back to the goods code), '#', and the line type. For example, material
                // "M100" with line type 2 gives "M100#2".
                sqlStr = @"select gd.BarCode,
       l.logoid,
       l.logocode,
       l.logoname,
       gd.goodscode,
       gd.UserID,
       gd.UserCode          as GroutingUserCode,
       gd.GroutingMouldCode as MouldCode,
       gd.GroutingDate,
       gd.DeliverTime,
       nvl(gd.MaterialCode, nvl(Goods.MaterialCode, Goods.GoodsCode)) ||'#'|| to_char(Goods.GOODS_LINE_TYPE) as GoodsModel, -- 用物料编码验证产品型号是否一致
       Goods.PlateLimitNum,
       nvl(gd.outlabelcode,
           Goods.MaterialCode ||
           (select a.workcode
              from tp_mst_account a
             where a.accountid = gd.accountid) || l.tagcode || gd.onlycode) as FinishedBarCode,
       o.ORDERNO
  from TP_PM_GroutingDailyDetail gd
 inner join tp_mst_logo l
    on gd.logoid = l.logoid
 inner join TP_PM_FinishedProduct f
    on f.GROUTINGDAILYDETAILID = gd.GROUTINGDAILYDETAILID
  left join tp_pm_order o
    on o.orderid = f.FHORDERID
 inner join TP_MST_Goods Goods
    on gd.goodsid = Goods.goodsid 
";

                // With no load batch number, only the scanned item is returned. With a batch
                // number, every finished item in the same batch is returned, and the parameter
                // keeps its name :BarCode.
                if (string.IsNullOrWhiteSpace(FINISHEDLOADBATCHNO))
                {
                    sqlStr += @" where gd.BarCode=:BarCode";
                }
                else
                {
                    sqlStr += " where f.FINISHEDLOADBATCHNO =:BarCode";
                    // The shared parameter object is changed in place, so the batch number is
                    // bound under the :BarCode name used in the appended WHERE clause.
                    oraParams[0].Value = FINISHEDLOADBATCHNO;
                }


                dataSet = oracleTrConn.GetSqlResultToDs(sqlStr, oraParams);

                // Success returns code 1 with the whole DataSet. Callers read the item rows from
                // Data, and the Message stays unset.
                if (dataSet != null && dataSet.Tables[0].Rows.Count > 0)
                {
                    result.Result = 1;
                    result.Data = dataSet;
                }
                else
                {
                    // A finished-product row with no joinable grouting, logo or goods data is
                    // reported as not grouted.
                    result.Result = -2;
                    result.Message = "条码【" + barcode + "】未注浆";
                    return result;
                }
                return result;
            }
            catch (Exception ex)
            {
                // The exception is passed on, and finally still closes the connection.
                throw ex;
            }
            finally
            {
                //判断数据库连接是否已经关闭
                if (oracleTrConn.ConnState == ConnectionState.Open)
                {
                    //关闭指定Oracle数据库连接。
                    oracleTrConn.Close();
                }
            }
        }

        /// <summary>
        /// 成品交接漏扫点处理
        /// </summary>
        /// <param name="oracleTrConn"></param>
        /// <param name="barcode"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static int AddBarCodeMissingFinishedHandover(IDBConnection oracleTrConn, string barcode, SUserInfo sUserInfo)
        {
            // There is no finally block here: the caller owns the connection and closes it. No
            // transaction is started in this method, so the sequence fetch and the insert run as
            // separate statements.
            try
            {
                // result stays 0 on every path that inserts nothing. After an insert it holds the
                // new MissID.
                int result = 0;

                // Reads the item's current flow procedure, its rework procedure (NVL turns a
                // missing one into 0), its goods, and the goods type from the joined goods table.
                string sqlStr = @"select TP_PM_InProduction.FlowProcedureID,NVL(TP_PM_InProduction.ReworkProcedureID,0) as ReworkProcedureID,
                                        TP_PM_InProduction.GoodsID,TP_PM_InProduction.GoodsCode,TP_PM_InProduction.GoodsName,
                                        TP_PC_Procedure.ProcedureCode,TP_PC_Procedure.ProcedureName,TP_MST_Goods.GoodsTypeID,TP_PM_InProduction.isrefire
                                        from TP_PM_InProduction  left join TP_PC_Procedure
                                        on TP_PM_InProduction.FlowProcedureID=TP_PC_Procedure.ProcedureID
                                        left join TP_MST_Goods on TP_PM_InProduction.GoodsID=TP_MST_Goods.GoodsID
                                        where TP_PM_InProduction.BarCode =:barCode";
                //查询在产品列表中,该条码目前所在的工序
                OracleParameter[] oraParams = new OracleParameter[]
                {
                    new OracleParameter(":barCode",OracleDbType.Varchar2, barcode, ParameterDirection.Input),
                };

                // The parameter is named :barCode to match the query text.
                DataSet dataSet = oracleTrConn.GetSqlResultToDs(sqlStr, oraParams);

                // A barcode with no in-production row skips everything and returns 0.
                if (dataSet != null && dataSet.Tables[0].Rows.Count > 0)
                {
                    //该条码目前所在的工序
                    int procedureID = Convert.ToInt32(dataSet.Tables[0].Rows[0]["FlowProcedureID"]);
                    // This procedure code and name are written into the Complete* columns of the
                    // new record.
                    string procedureCode = dataSet.Tables[0].Rows[0]["ProcedureCode"].ToString();
                    string procedureName = dataSet.Tables[0].Rows[0]["ProcedureName"].ToString();

                    int goodsID= Convert.ToInt32(dataSet.Tables[0].Rows[0]["GoodsID"]);
                    string goodsCode = dataSet.Tables[0].Rows[0]["GoodsCode"].ToString();
                    string goodsName = dataSet.Tables[0].Rows[0]["GoodsName"].ToString();
                    // GoodsTypeID comes from the left join on TP_MST_Goods, not from the
                    // in-production row.
                    int goodsTypeID = Convert.ToInt32(dataSet.Tables[0].Rows[0]["GoodsTypeID"]);

                    int reworkProcedureID= Convert.ToInt32(dataSet.Tables[0].Rows[0]["ReworkProcedureID"]);
                    int isrefire = Convert.ToInt32(dataSet.Tables[0].Rows[0]["isrefire"]);

                    // Without a rework procedure, the miss point is a next step reached from the
                    // current procedure by a FlowFlag 2 flow. It must be active (valueflag '1'),
                    // mandatory (MUSTFLAG '1'), and configured for the goods on the grouting
                    // record; the highest MissPriority wins, then the lowest displayno. With a
                    // rework procedure, that procedure itself is the miss point.
                    if (reworkProcedureID == 0)
                    {
                        //1,取漏扫点
                        sqlStr = @" select TP_PC_Procedure.ProcedureID,TP_PC_Procedure.ProcedureCode,TP_PC_Procedure.ProcedureName,TP_PC_Procedure.NodeType from TP_PC_ProcedureGoods
                                 left join TP_PC_Procedure on TP_PC_ProcedureGoods.ProcedureID=TP_PC_Procedure.ProcedureID
                                  where TP_PC_ProcedureGoods.goodsid=( select Goodsid from TP_PM_GroutingDailyDetail where BarCode=:barCode) 
                                 and  TP_PC_ProcedureGoods.ProcedureID in(
                                                            select  pro.ProcedureID
                                                                    from TP_PC_ProcedureFlow flow
                                                                    inner join TP_PC_Procedure pro
                                                                    on flow.arriveprocedureid = pro.procedureid
                                                                    inner join TP_PC_ProductionLine line
                                                                    on pro.ProductionLineID = line.ProductionLineID
                                                                    where flow.ProcedureID =:procedureID
                                                                    and flow.FlowFlag = 2 and pro.valueflag = '1'
                                                                    -- 非必须工序，不记漏扫
                                                                    and pro.MUSTFLAG = '1'
                                 )  order by MissPriority DESC, displayno --ProcedureCode DESC";

                        oraParams = new OracleParameter[]
                        {
                            new OracleParameter(":procedureID",OracleDbType.Int32, procedureID, ParameterDirection.Input),
                            new OracleParameter(":barCode",OracleDbType.Varchar2, barcode, ParameterDirection.Input),
                        };
                    }
                    else
                    {
                        // The rework branch reads the four procedure columns the code below
                        // expects, so both branches produce rows of the same shape.
                        sqlStr = @"select TP_PC_Procedure.ProcedureID,TP_PC_Procedure.ProcedureCode,TP_PC_Procedure.ProcedureName,TP_PC_Procedure.NodeType from TP_PC_Procedure where ProcedureID=:procedureID";
                        oraParams = new OracleParameter[]
                       {
                            new OracleParameter(":procedureID",OracleDbType.Int32, reworkProcedureID, ParameterDirection.Input),
                       };
                    }
                    
                    // Both branches feed this one query call, and only its first row is used.
                    dataSet = oracleTrConn.GetSqlResultToDs(sqlStr, oraParams);
                    // Finding no candidate step returns 0, which the caller reports as -5.
                    if (dataSet == null || dataSet.Tables.Count <= 0 || dataSet.Tables[0].Rows.Count <= 0) return result;

                    // Thanks to the ORDER BY in the route query, the first row is the preferred
                    // miss point.
                    int arriveProcedureID = Convert.ToInt32(dataSet.Tables[0].Rows[0]["ProcedureID"]);
                    string procedureCodeOut = dataSet.Tables[0].Rows[0]["ProcedureCode"].ToString();
                    string procedureNameOut = dataSet.Tables[0].Rows[0]["ProcedureName"].ToString();

                    //2,判断无误后，检查漏扫点记录是否已存在，不存在则新增一条漏扫点记录
                    sqlStr = "select 1 from TP_PM_BarCodeMissing where barcode=:barcode and MissProcedureID=:MissProcedureID and ProcedureID is null";

                    // The check looks for an open record with the same barcode and miss procedure
                    // and a null ProcedureID. The insert below writes ProcedureID as null, so
                    // repeated scans return 0 instead of adding another open record for that
                    // point.
                    oraParams = new OracleParameter[]
                    {
                        new OracleParameter(":barcode",OracleDbType.Varchar2, barcode, ParameterDirection.Input),
                        new OracleParameter(":MissProcedureID",OracleDbType.Int32, arriveProcedureID, ParameterDirection.Input),
                    };

                    dataSet = oracleTrConn.GetSqlResultToDs(sqlStr, oraParams);

                    // An existing open record means nothing is inserted and 0 is returned. A null
                    // DataSet also skips the insert.
                    if (dataSet != null && dataSet.Tables[0].Rows.Count == 0)
                    {
                        int organizationID=0;
                        string organizationName = "";
                        string organizationCode = "";
                        string organizationFullName = "";

                        // The organization written into the record belongs to the miss procedure,
                        // not to the current procedure.
                        sqlStr = @"select TP_MST_Organization.OrganizationID 
                                                 ,TP_MST_Organization.OrganizationName
                                                 ,TP_MST_Organization.OrganizationCode
                                                 ,TP_MST_Organization.OrganizationFullName
                                            from TP_PC_Procedure left join TP_MST_Organization
                                            on TP_MST_Organization.OrganizationID=TP_PC_Procedure.OrganizationID
                                            where TP_PC_Procedure.ProcedureID=:ProcedureID";
                        //工段信息
                        oraParams = new OracleParameter[]
                        {
                            new OracleParameter(":ProcedureID",OracleDbType.Int32, arriveProcedureID, ParameterDirection.Input),
                        };

                        dataSet= oracleTrConn.GetSqlResultToDs(sqlStr, oraParams);
                        // Only the first row is read, since ProcedureID selects a single
                        // procedure.
                        organizationID = Convert.ToInt32(dataSet.Tables[0].Rows[0]["OrganizationID"]);
                        organizationName = dataSet.Tables[0].Rows[0]["OrganizationName"].ToString();
                        organizationCode = dataSet.Tables[0].Rows[0]["OrganizationCode"].ToString();
                        organizationFullName = dataSet.Tables[0].Rows[0]["OrganizationFullName"].ToString();

                        // ProcedureCode and ProcedureName are written as empty strings and
                        // ProcedureID as null. That null ProcedureID is what the duplicate check
                        // above treats as an open record.
                        string NextProcedureCode = "";
                        string NextProcedureName = "";

                        string SEQsql = "select SEQ_PM_BarCodeMissing_MissID.nextval from dual";
                        // The MissID is taken from the sequence before the insert so it can be
                        // returned. The caller hands it on as OtherStatus.
                        result= Convert.ToInt32(oracleTrConn.GetSqlResultToStr(SEQsql,null));

                        //3,以完工工序为本次记录补录的工序
                        sqlStr = @"insert into TP_PM_BarCodeMissing(MissID,
                                          BarCode,
                                          OrganizationID,
                                          OrganizationName,
                                          OrganizationCode,
                                          OrganizationFullName,
                                          CompleteProcedureID,
                                          CompleteProcedureCode,
                                          CompleteProcedureName,
                                          ProcedureID,
                                          ProcedureCode,
                                          ProcedureName,
                                          MissProcedureID,
                                          MissProcedureCode,
                                          MissProcedureName,
                                          GoodsID, 
                                          GoodsCode,
                                          GoodsName,
                                          GoodsTypeID,
                                          CreateUserID,
                                          UpdateUserID,
                                          AccountID
                                        ) values
                                        ( :MissID,
                                          :BarCode,
                                          :OrganizationID,
                                          :OrganizationName,
                                          :OrganizationCode,
                                          :OrganizationFullName,
                                          :CompleteProcedureID,
                                          :CompleteProcedureCode,
                                          :CompleteProcedureName,
                                          :ProcedureID,
                                          :ProcedureCode,
                                          :ProcedureName,
                                          :MissProcedureID,
                                          :MissProcedureCode,
                                          :MissProcedureName,
                                          :GoodsID, 
                                          :GoodsCode,
                                          :GoodsName,
                                          :GoodsTypeID,
                                          :CreateUserID,
                                          :UpdateUserID,
                                          :AccountID
                                        )
                                        ";

                        // Parameters follow the column list: CompleteProcedure holds the item's
                        // current flow procedure, MissProcedure holds the step chosen above, and
                        // the user ID fills both the create and update user columns.
                        oraParams = new OracleParameter[]
                        {
                            new OracleParameter(":MissID",OracleDbType.Int32,result, ParameterDirection.Input),
                            new OracleParameter(":BarCode",OracleDbType.Varchar2, barcode, ParameterDirection.Input),

                            new OracleParameter(":OrganizationID",OracleDbType.Int32, organizationID, ParameterDirection.Input),
                            new OracleParameter(":OrganizationName",OracleDbType.Varchar2, organizationName, ParameterDirection.Input),
                            new OracleParameter(":OrganizationCode",OracleDbType.Varchar2, organizationCode, ParameterDirection.Input),
                            new OracleParameter(":OrganizationFullName",OracleDbType.Varchar2, organizationFullName, ParameterDirection.Input),


                            new OracleParameter(":CompleteProcedureID",OracleDbType.Int32, procedureID, ParameterDirection.Input),
                            new OracleParameter(":CompleteProcedureCode",OracleDbType.Varchar2, procedureCode, ParameterDirection.Input),
                            new OracleParameter(":CompleteProcedureName",OracleDbType.Varchar2, procedureName, ParameterDirection.Input),

                            new OracleParameter(":ProcedureID",OracleDbType.Int32, null, ParameterDirection.Input),
                            new OracleParameter(":ProcedureCode",OracleDbType.Varchar2, NextProcedureCode, ParameterDirection.Input),
                            new OracleParameter(":ProcedureName",OracleDbType.Varchar2, NextProcedureName, ParameterDirection.Input),

                            new OracleParameter(":MissProcedureID",OracleDbType.Int32, arriveProcedureID, ParameterDirection.Input),
                            new OracleParameter(":MissProcedureCode",OracleDbType.Varchar2, procedureCodeOut, ParameterDirection.Input),
                            new OracleParameter(":MissProcedureName",OracleDbType.Varchar2, procedureNameOut, ParameterDirection.Input),

                            new OracleParameter(":GoodsID",OracleDbType.Int32, goodsID, ParameterDirection.Input),
                            new OracleParameter(":GoodsCode",OracleDbType.Varchar2, goodsCode, ParameterDirection.Input),
                            new OracleParameter(":GoodsName",OracleDbType.Varchar2, goodsName, ParameterDirection.Input),
                            new OracleParameter(":GoodsTypeID",OracleDbType.Int32, goodsTypeID, ParameterDirection.Input),

                            new OracleParameter(":CreateUserID",OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                            new OracleParameter(":UpdateUserID",OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                            new OracleParameter(":AccountID",OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                        };

                        // The insert runs through GetSqlResultToStr, and its return value is not
                        // used.
                        oracleTrConn.GetSqlResultToStr(sqlStr, oraParams);
                    }
                }

                // The return value is the inserted MissID, or 0 when nothing was inserted.
                return result;
            }
            catch (Exception ex)
            {
                // The exception goes to FinishedHandoverBarcode, whose finally closes the shared
                // connection.
                throw ex;
            }
        }
    }
}
