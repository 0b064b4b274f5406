/*
 * Moves production barcodes between the in-production table, its trash table and the
 * finished-product table, all inside a transaction that the caller supplies. Each helper runs
 * parameterized Oracle statements through the IDBTransaction it is handed, so commit and rollback
 * stay with the caller and several helpers can be chained in one unit of work. Most writers report
 * failure by returning a formatted MSG_CMN_W001 message and success by returning null; the two
 * kiln-car readers return a DataSet or null. AddFinishedProduct copies a barcode's row out of
 * tp_pm_inproduction and DeletePDAInProduction removes that row, so when both run for one barcode
 * the copy must come first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Basics.Library;
using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using Oracle.DataAccess.Client;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;


namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogicDAL
    {
        #region From StandardCapacity_AS

        /// <summary>
        /// Removes a barcode from tp_pm_inproduction. When FinishedProduct is false, the row is
        /// first archived into TP_PM_InProductionTrash, with the level, user, procedure and
        /// ProductionDataID columns replaced by values from the entity and sUserInfo. When it is
        /// true, the row is deleted with no archive copy. It returns null whatever the row counts
        /// are, so it never hands an error string back to its caller.
        /// </summary>
        private static string DeletePDAInProduction(Basics.DataAccess.IDBTransaction oracleTrConn, InProductionEntity delInProductionEntity, bool FinishedProduct, Service.DataModels.SUserInfo sUserInfo)
        {
            // Only the final delete uses this array; the archive statements build their own
            // parameters.
            OracleParameter[] selectPars = new OracleParameter[]
            {
                 new OracleParameter(":barcode", delInProductionEntity.BarCode)
            };

            int result = 0;

            #region

            // The archive has to run before the delete below, because its insert selects its
            // column values from the tp_pm_inproduction row that the delete removes.
            if (!FinishedProduct)
            {
                //产品不在成品库中，把产生放到垃圾表中(加入删除垃圾表)
                OracleParameter[] insertPars = new OracleParameter[] 
                            {
                                new OracleParameter(":barcode",delInProductionEntity.BarCode),
                                                new OracleParameter(":FlowProcedureID",delInProductionEntity.CompleteProcedureID),new OracleParameter(":CreateUserID",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input),
                                                new OracleParameter(":UpdateUserID",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input),
                                                 new OracleParameter(":ProductionDataID",OracleDbType.Int32,delInProductionEntity.ProductionDataID,ParameterDirection.Input),
                                                new OracleParameter(":GoodsLevelID",OracleDbType.Int32,delInProductionEntity.GoodsLevelID,ParameterDirection.Input),
                                                new OracleParameter(":GoodsLevelTypeID",OracleDbType.Int32,delInProductionEntity.GoodsLevelTypeID,ParameterDirection.Input)
                            };

                #region 更新删除记录表数据
                //删除的记录放到TP_PM_InProductionTrash里面
                string sqlIUTrash = @"update  TP_PM_InProductionTrash set ProductionDataID=:ProductionDataID where barcode=:barcode";

                // Before the new trash row is added, any earlier trash rows for the same barcode
                // are given the current ProductionDataID, so every archived copy of that barcode
                // carries the same value. Zero matching rows is normal for a barcode that is being
                // deleted for the first time.
                result = oracleTrConn.ExecuteNonQuery(sqlIUTrash, new OracleParameter(":barcode", delInProductionEntity.BarCode),
                                new OracleParameter(":ProductionDataID", delInProductionEntity.ProductionDataID));

                // INSERT ... SELECT copies the live row column for column. Only GoodsLevelID,
                // GoodsLevelTypeID, CreateUserID, UpdateUserID, FlowProcedureID, ProcedureID and
                // ProductionDataID come from bound parameters. :FlowProcedureID fills both
                // FlowProcedureID and ProcedureID with the entity's CompleteProcedureID, while
                // FlowProcedureTime and ProcedureTime keep the times from the live row.
                sqlIUTrash = @"insert into TP_PM_InProductionTrash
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
                                        ProductionDataID,
                                        logoid, ISREWORKFLAG, SEMICHECKID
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
                                        :FlowProcedureID,
                                        FlowProcedureTime,
                                        :FlowProcedureID,
                                        ProcedureTime,
                                        :ProductionDataID,
                                        logoid, ISREWORKFLAG, SEMICHECKID
                                        from TP_PM_InProduction
                                        where barcode=:barcode
                                    ";

                // If no live row exists for the barcode, the select returns nothing and zero rows
                // are inserted, with no error raised.
                result = oracleTrConn.ExecuteNonQuery(sqlIUTrash, insertPars);
                #endregion
            }
            #endregion

            #region 删除在生产区数据
            // This runs in both branches. It matches on barcode alone, so every in-production row
            // with this barcode is deleted.
            string sql = "delete tp_pm_inproduction where barcode = :barcode";
            result += oracleTrConn.ExecuteNonQuery(sql, selectPars);
            return null;
            #endregion
        }

        #endregion

        #region 保存成品
        /// <summary>
        /// 删除窑车产品
        /// </summary>
        /// <returns></returns>
        private static string DeleteKilnCarGoodsByKilnCarID(Basics.DataAccess.IDBTransaction oracleTrConn, int pKilnCarID)
        {
            // Clears every TP_PM_KilnCarGoods row of one kiln car. Deleting zero rows counts as
            // failure: an empty or unknown kiln car produces the formatted warning, and any
            // positive count returns null.
            string sql = "delete TP_PM_KilnCarGoods where KilnCarID = :pKilnCarID";
            int result = oracleTrConn.ExecuteNonQuery(sql, new OracleParameter(":pKilnCarID", OracleDbType.Int32, pKilnCarID, ParameterDirection.Input));
            if (result <= 0)
            {
                // The message is formatted with the item (kiln car products) and the action
                // (save), which ties it to the save flow this delete belongs to.
                return string.Format(Messages.MSG_CMN_W001, "窑车产品", "保存");
            }
            return null;
        }


        /// <summary>
        /// Inserts one tp_pm_finishedproduct row by copying the barcode's tp_pm_inproduction row
        /// and adding the level, the creating user, the account date, the OnlyCode from
        /// tp_pm_groutingdailydetail and finishedloadbatchno. The SQL text is built in pieces
        /// because GoodsLevelID and GoodsLevelTypeID are each filled from a bound parameter, a
        /// subquery or a level resolved in this method. It returns null when exactly one row is
        /// inserted, and the formatted warning otherwise.
        /// </summary>
        private static string AddFinishedProduct(Basics.DataAccess.IDBTransaction oracleTrConn, FinishedProductEntity finishedProduct, Service.DataModels.SUserInfo sUserInfo, string finishedloadbatchno)
        {

            // Holds only the parameters that the assembled text actually references, so each level
            // parameter is added only in the branch that emits it.
            List<OracleParameter> insertList = new List<OracleParameter>();
            string sql = "";
            sql = @" insert into tp_pm_finishedproduct (barcode,  productionlineid,  productionlinecode,  productionlinename,  ispublicbody,  isrefire,  GoodsLevelID,  GoodsLevelTypeID,  goodsid,  goodscode,  goodsname,  groutingdailyid,  groutingdailydetailid,  groutingdate,  groutinglineid,  groutinglinecode,  groutinglinename,  gmouldtypeid,  groutinglinedetailid,  groutingmouldcode,  mouldcode,  accountdate,  accountid,  createuserid,  updateuserid, groutinguserid,  groutingusercode,  groutingnum,  kilnid,  kilncode,  kilnname,  kilncarid,  kilncarcode,  kilncarname,  kilncarbatchno,  kilncarposition,  specialRepairflag,  logoid,OnlyCode ,finishedloadbatchno)  select barcode,  productionlineid,  productionlinecode,  productionlinename,  ispublicbody,  isrefire, ";

            // These hold the default level found by the lookup below and stay null when the caller
            // supplied a GoodsLevelID.
            int? GoodsLevelTypeId = null;//为了记录默认级别类型，用于后面条件判断
            int? GoodsLevelID = null;

            // The default-level lookup, reached only when the caller gave no GoodsLevelID.
            if (finishedProduct.GoodsLevelID == null)//没带级别过来抓默认级别
            {
                #region
                // Finds the level rows whose type equals the GoodsLevelTypeID already stored on
                // the barcode's live row, within the user's account. Only the first returned row
                // decides what happens below.
                string _Sql = @"select GoodsLevelID,GoodsLevelTypeID from TP_MST_GoodsLevel where GoodsLevelTypeID=
                            (
                               select distinct GoodsLevelTypeID from tp_pm_inproduction  where Barcode=:barcode)  and AccountID=:accountID";
                DataSet ds = oracleTrConn.GetSqlResultToDs(_Sql, new OracleParameter(":barcode", finishedProduct.BarCode), new OracleParameter(":accountID", sUserInfo.AccountID));
                // A null DataSet or an empty result, for example when the live row has no type
                // yet, falls through to the type-4 fallback in the else branch.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    // If the first row's GoodsLevelID is empty, both defaults stay null.
                    if (ds.Tables[0].Rows[0]["GoodsLevelID"].ToString() != "")
                    {
                        // Type 5, and any type other than 4, takes the first row's level and type
                        // as they are. Type 4 re-reads the account's type-4 levels instead.
                        if (Convert.ToInt32(ds.Tables[0].Rows[0]["GoodsLevelTypeID"]) == 5)
                        {
                            GoodsLevelTypeId = Convert.ToInt32(ds.Tables[0].Rows[0]["GoodsLevelTypeID"]);
                            GoodsLevelID = Convert.ToInt32(ds.Tables[0].Rows[0]["GoodsLevelID"]);
                        }
                        else if (Convert.ToInt32(ds.Tables[0].Rows[0]["GoodsLevelTypeID"]) == 4)
                        {
                            // Same query as the fallback further down: the account's type-4
                            // levels, whichever barcode is being saved.
                            string _SqlGood = @"select GoodsLevelID,GoodsLevelTypeID from TP_MST_GoodsLevel where GoodsLevelTypeID=4 and AccountID=:accountID";
                            ds = oracleTrConn.GetSqlResultToDs(_SqlGood, new OracleParameter(":accountID", sUserInfo.AccountID));
                            // The first type-4 row supplies the level; if its GoodsLevelID is
                            // empty, the defaults stay null.
                            if (ds.Tables[0].Rows[0]["GoodsLevelID"].ToString() != "")
                            {
                                GoodsLevelTypeId = Convert.ToInt32(ds.Tables[0].Rows[0]["GoodsLevelTypeID"]);
                                GoodsLevelID = Convert.ToInt32(ds.Tables[0].Rows[0]["GoodsLevelID"]);

                            }
                        }
                        else
                        {
                            GoodsLevelTypeId = Convert.ToInt32(ds.Tables[0].Rows[0]["GoodsLevelTypeID"]);
                            GoodsLevelID = Convert.ToInt32(ds.Tables[0].Rows[0]["GoodsLevelID"]);

                        }
                    }

                }
                else
                {
                    //默认取级别类型为4的级别
                    string _SqlGood = @"select GoodsLevelID,GoodsLevelTypeID from TP_MST_GoodsLevel where GoodsLevelTypeID=4 and AccountID=:accountID";
                    // Worked case: the live row's GoodsLevelTypeID is null, so the first query's
                    // subquery matches nothing, that query returns no rows, and the account's
                    // first type-4 level becomes the default.
                    ds = oracleTrConn.GetSqlResultToDs(_SqlGood, new OracleParameter(":accountID", sUserInfo.AccountID));
                    if (ds.Tables[0].Rows[0]["GoodsLevelID"].ToString() != "")
                    {
                        GoodsLevelTypeId = Convert.ToInt32(ds.Tables[0].Rows[0]["GoodsLevelTypeID"]);
                        GoodsLevelID = Convert.ToInt32(ds.Tables[0].Rows[0]["GoodsLevelID"]);

                    }
                }
                #endregion
            }
            // With no caller level, the resolved default is written into the SQL text as a number
            // rather than bound. With a caller level, :GoodsLevelID is bound from the entity.
            if (finishedProduct.GoodsLevelID == null)//如果级别为空则赋值,有级别则此处不给参数赋值
            {
                sql = sql + GoodsLevelID + " ,";
            }
            else
            {
                sql += " :GoodsLevelID, ";
                insertList.Add(new OracleParameter(":GoodsLevelID", finishedProduct.GoodsLevelID));
            }
            // GoodsLevelTypeID is tested on its own, apart from GoodsLevelID. A caller may pass
            // one without the other. A missing type is read from the given level, or falls back to
            // the type resolved from the default lookup.
            if (finishedProduct.GoodsLevelTypeID == null && finishedProduct.GoodsLevelID != null)
            {
                // The caller gave a level but no type, so the type is looked up in
                // TP_MST_GoodsLevel through the same :GoodsLevelID bound just above, keeping type
                // and level consistent.
                sql += " (select GoodsLevelTypeID from TP_MST_GoodsLevel where GoodsLevelID=:GoodsLevelID), ";
            }
            else if (finishedProduct.GoodsLevelTypeID == null)//如果级别为空则赋值,有级别则此处不给参数赋值
            {
                // Neither level nor type was given, so the type found by the default lookup is
                // written as a literal, matching the default level emitted above.
                sql = sql + GoodsLevelTypeId + " ,";
            }
            else
            {
                // A caller-supplied type is always bound, even when the level came from the
                // default lookup. Example: GoodsLevelID null with GoodsLevelTypeID 4 gives the
                // looked-up default level together with the bound type 4.
                sql += " :GoodsLevelTypeID, ";
                insertList.Add(new OracleParameter(":GoodsLevelTypeID", finishedProduct.GoodsLevelTypeID));

            }
            // These columns must stay in the same order as the column list at the top of the
            // INSERT, because INSERT ... SELECT pairs columns by position.
            sql += @" goodsid,  goodscode,  goodsname,  groutingdailyid,  groutingdailydetailid,  groutingdate,  groutinglineid,  groutinglinecode,  groutinglinename,  gmouldtypeid,  groutinglinedetailid,  groutingmouldcode,  mouldcode,";
            // accountdate is computed in the database by fun_cmn_getaccountdate from the live
            // row's accountid.
            sql += @"  fun_cmn_getaccountdate(accountid),  accountid,  :createuserid,  :updateuserid,";
            sql += @"  groutinguserid,  groutingusercode,  groutingnum,  kilnid,  kilncode,  kilnname,  kilncarid,  kilncarcode,  kilncarname,  kilncarbatchno,  kilncarposition,";
            // OnlyCode is read by barcode from tp_pm_groutingdailydetail, so a barcode with no
            // detail row gets a null OnlyCode.
            sql += @"  specialRepairflag,  logoid,  (select OnlyCode from tp_pm_groutingdailydetail where barcode=:barcode), :finishedloadbatchno";
            // This select decides the row count: if there is no live row for the barcode, zero
            // rows are inserted.
            sql += @" from tp_pm_inproduction  where Barcode=:barcode";
            // The parameters appended here are referenced in every variant of the text.
            insertList.Add(new OracleParameter(":createuserid", sUserInfo.UserID));
            insertList.Add(new OracleParameter(":updateuserid", sUserInfo.UserID));
            insertList.Add(new OracleParameter(":barcode", finishedProduct.BarCode));
            insertList.Add(new OracleParameter(":finishedloadbatchno", finishedloadbatchno));
            int result = oracleTrConn.ExecuteNonQuery(sql, insertList.ToArray());
            // Exactly one inserted row counts as success. Zero rows (the barcode is not in
            // production) or more than one both return the warning to the caller inside its
            // transaction.
            if (result != 1)
            {
                return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
            }
            return null;
        }

        /// <summary>
        ///  添加生产中条码
        /// 增加一个参数做特殊处理 isSendback 是否是送回流线内的
        /// </summary>
        /// <returns></returns>
        private static string AddInProduction(Basics.DataAccess.IDBTransaction oracleTrConn, InProductionEntity inProduction, Service.DataModels.SUserInfo sUserInfo, DataSet _dsDataset, bool isSendBody = false)
        {
            // Adds a barcode to tp_pm_inproduction at FlowProcedureID, but only if it is not
            // already there. An existing row, or a null result from the existence query, makes the
            // method return null without writing anything. The production line comes from the
            // procedure, the grouting details from the first row of _dsDataset, and the rest from
            // inProduction and sUserInfo. After a successful insert, the barcode's
            // TP_PM_USEDBARCODE status is set to 4 when isSendBody is true and to 3 otherwise.
            string _sql = @"select 1 from tp_pm_inproduction where barcode = :barcode ";
            DataSet ds_inProduction = oracleTrConn.GetSqlResultToDs(_sql, new OracleParameter(":barcode", inProduction.BarCode.Trim()));
            if (ds_inProduction != null && ds_inProduction.Tables[0].Rows.Count == 0)
            {
                //取得工序所在的产线

                string sql = @"select TP_PC_ProductionLine.ProductionLineID,TP_PC_ProductionLine.ProductionLineCode,TP_PC_ProductionLine.ProductionLineName
                                from TP_PC_Procedure inner join TP_PC_ProductionLine 
                                on TP_PC_Procedure.ProductionLineID=TP_PC_ProductionLine.ProductionLineID
                                where TP_PC_Procedure.ProcedureID=:ProcedureID
                                    ";
                // Resolves the line that owns the procedure. If the procedure is unknown, the line
                // ID stays 0 and the line code and name stay empty.
                DataSet _dsDataset1 = oracleTrConn.GetSqlResultToDs(sql, new OracleParameter(":ProcedureID", inProduction.FlowProcedureID));

                int _proLineId = 0;
                string _proLineCode = "";
                string _proLineName = "";
                if (_dsDataset1 != null && _dsDataset1.Tables[0].Rows.Count > 0)
                {
                    _proLineId = Convert.ToInt32(_dsDataset1.Tables[0].Rows[0]["ProductionLineID"]);
                    _proLineCode = _dsDataset1.Tables[0].Rows[0]["ProductionLineCode"].ToString();
                    _proLineName = _dsDataset1.Tables[0].Rows[0]["ProductionLineName"].ToString();
                }

                #region 变量赋值
                // Defaults used when _dsDataset is null or has no rows: numeric columns 0, text
                // columns empty, and the grouting date and logoid null.
                int _GoodsID = 0;
                int _GroutingDailyID = 0;
                int _GroutingDailyDetailID = 0;
                int _GroutingLineID = 0;
                int _GMouldTypeID = 0;
                int _CanManyTimes = 0;
                int _GroutingLineDetailID = 0;
                string _GoodsCode = "";
                string _GoodsName = "";
                string _GroutingLineCode = "";
                string _GroutingLineName = "";
                string _GroutingMouldCode = "";
                string _MouldCode = "";
                DateTime? _GroutingDate = null;
                int _GroutingUserID = 0;
                int _GroutingNum = 0;
                string _GroutingUserCode = "";
                int? _logoid = null;
                // Only the first row of _dsDataset is read. The caller's result set must carry
                // every column named below, and a DBNull in any of the integer or date columns
                // makes Convert throw.
                if (_dsDataset != null && _dsDataset.Tables[0].Rows.Count > 0)
                {
                    _GoodsID = Convert.ToInt32(_dsDataset.Tables[0].Rows[0]["GoodsID"]);
                    _GroutingDailyID = Convert.ToInt32(_dsDataset.Tables[0].Rows[0]["GroutingDailyID"]);
                    _GroutingDailyDetailID = Convert.ToInt32(_dsDataset.Tables[0].Rows[0]["GroutingDailyDetailID"]);
                    _GroutingLineID = Convert.ToInt32(_dsDataset.Tables[0].Rows[0]["GroutingLineID"]);
                    _GroutingLineDetailID = Convert.ToInt32(_dsDataset.Tables[0].Rows[0]["GroutingLineDetailID"]);
                    _GroutingDate = Convert.ToDateTime(_dsDataset.Tables[0].Rows[0]["GroutingDate"]);
                    _GoodsCode = _dsDataset.Tables[0].Rows[0]["GoodsCode"].ToString();
                    _GoodsName = _dsDataset.Tables[0].Rows[0]["GoodsName"].ToString();

                    _GroutingLineCode = _dsDataset.Tables[0].Rows[0]["GroutingLineCode"].ToString();
                    _GroutingLineName = _dsDataset.Tables[0].Rows[0]["GroutingLineName"].ToString();
                    _GroutingMouldCode = _dsDataset.Tables[0].Rows[0]["GroutingMouldCode"].ToString();
                    _MouldCode = _dsDataset.Tables[0].Rows[0]["MouldCode"].ToString();

                    _GroutingUserCode = _dsDataset.Tables[0].Rows[0]["GroutingUserCode"].ToString();
                    _GroutingUserID = Convert.ToInt32(_dsDataset.Tables[0].Rows[0]["GroutingUserID"]);
                    _GMouldTypeID = Convert.ToInt32(_dsDataset.Tables[0].Rows[0]["GMouldTypeID"]);
                    _CanManyTimes = Convert.ToInt32(_dsDataset.Tables[0].Rows[0]["CanManyTimes"]);

                    _GroutingNum = Convert.ToInt32(_dsDataset.Tables[0].Rows[0]["GroutingNum"]);
                    // logoid is the one nullable value here: an empty column leaves _logoid null
                    // instead of being converted.
                    if (_dsDataset.Tables[0].Rows[0]["logoid"].ToString() != "")
                    {
                        _logoid = Convert.ToInt32(_dsDataset.Tables[0].Rows[0]["logoid"]);
                    }
                }

                #endregion

                // GoodsLevelTypeID is inserted as NULL, and FlowProcedureTime and ProcedureTime
                // both take sysdate from the database server's clock.
                sql = " insert into tp_pm_inproduction (" +
                    "  barcode, productionlineid, productionlinecode, productionlinename, proceduremodel, modeltype, ispublicbody, goodsid, goodscode, goodsname, userid, groutingdailyid, groutingdailydetailid, groutingdate, groutinglineid, groutinglinecode, groutinglinename, gmouldtypeid, canmanytimes, groutinglinedetailid, groutingmouldcode, mouldcode, accountid, createuserid, updateuserid," +
                    "GoodsLevelTypeID, GroutingUserID, GroutingUserCode, GroutingNum, SpecialRepairflag, FlowProcedureID, FlowProcedureTime, ProcedureID, ProcedureTime, ProductionDataID,logoid " +
                    ") values ( " +
                    ":barcode, :productionlineid, :productionlinecode, :productionlinename, :procedureModel, :modelType, :isPublicBody, :goodsid, :goodscode, :goodsname, :userID, :groutingdailyid, :groutingdailydetailid, :groutingdate, :groutinglineid, :groutinglinecode, :groutinglinename, :gmouldtypeid, :canmanytimes, :groutinglinedetailid, :groutingmouldcode, :mouldcode, :accountID, :createUserID, :updateUserID, " +
                    " null, :groutinguserid, :groutingusercode, :groutingnum, :specialRepairflag, :flowProcedureID, sysdate, :procedureID, sysdate, :productionDataID,:logoid ) ";

                // :flowProcedureID and :procedureID are both bound to
                // inProduction.FlowProcedureID, so a new row starts with its flow procedure equal
                // to its current procedure.
                int result = oracleTrConn.ExecuteNonQuery(sql,
                                                                new OracleParameter(":procedureModel", inProduction.ProcedureModel),
                                                                new OracleParameter(":modelType", inProduction.ModelType),
                                                                new OracleParameter(":isPublicBody", inProduction.IsPublicBody),
                                                                new OracleParameter(":userID", inProduction.UserID),
                                                                new OracleParameter(":accountID", sUserInfo.AccountID),
                                                                new OracleParameter(":createUserID", sUserInfo.UserID), new OracleParameter(":updateUserID", sUserInfo.UserID),
                                                                new OracleParameter(":barcode", inProduction.BarCode),
                                                                new OracleParameter(":specialRepairflag", inProduction.SpecialRepairflag),
                                                                new OracleParameter(":productionlineid", _proLineId),
                                                                new OracleParameter(":productionlinecode", _proLineCode),
                                                                new OracleParameter(":productionlinename", _proLineName),
                                                                new OracleParameter(":goodsid", _GoodsID),
                                                                new OracleParameter(":goodscode", _GoodsCode),
                                                                new OracleParameter(":goodsname", _GoodsName),
                                                                new OracleParameter(":groutingdailyid", _GroutingDailyID),
                                                                new OracleParameter(":groutingdailydetailid", _GroutingDailyDetailID),
                                                                new OracleParameter(":groutingdate", _GroutingDate),
                                                                new OracleParameter(":groutinglineid", _GroutingLineID),
                                                                new OracleParameter(":groutinglinecode", _GroutingLineCode),
                                                                new OracleParameter(":groutinglinename", _GroutingLineName),
                                                                new OracleParameter(":gmouldtypeid", _GMouldTypeID),
                                                                new OracleParameter(":canmanytimes", _CanManyTimes),
                                                                new OracleParameter(":groutinglinedetailid", _GroutingLineDetailID),
                                                                new OracleParameter(":groutingmouldcode", _GroutingMouldCode),
                                                                new OracleParameter(":mouldcode", _MouldCode),
                                                                new OracleParameter(":groutinguserid", _GroutingUserID),
                                                                new OracleParameter(":groutingusercode", _GroutingUserCode),
                                                                new OracleParameter(":groutingnum", _GroutingNum),
                                                                new OracleParameter(":flowProcedureID", inProduction.FlowProcedureID),
                                                                new OracleParameter(":procedureID", inProduction.FlowProcedureID),
                                                                new OracleParameter(":productionDataID", inProduction.ProductionDataID),
                                                                new OracleParameter(":logoid", _logoid)
                                                                );
                // A failed insert returns here before the status update, so TP_PM_USEDBARCODE
                // changes only after a row has been added.
                if (result != 1)
                {
                    return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
                }

                // The status is a fixed literal concatenated into the text, so only 4 or 3 can
                // reach the SQL; the barcode itself is bound.
                string reworkFlag = isSendBody ? "4" : "3";

                string sql1 = "update TP_PM_USEDBARCODE set barcodestatus=" + reworkFlag + " where barcode=:barcode";

                // Only the insert's row count decides the return value; this update's count is not
                // examined.
                oracleTrConn.ExecuteNonQuery(sql1, new OracleParameter(":barcode", inProduction.BarCode));
            }
            return null;
        }
        /// <summary>
        /// 取得验证不完整行的窑车信息
        /// </summary>
        /// <param name="oracleTrConn"></param>
        /// <param name="barcode"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        private static DataSet GetFinishCheckKilnCarInfo(Basics.DataAccess.IDBTransaction oracleTrConn, string barcode, Service.DataModels.SUserInfo sUserInfo)
        {
            // Reads the kiln, kiln car, batch number and position recorded for a barcode from both
            // the live table and TP_PM_InProductionTrash, so a barcode already archived by
            // DeletePDAInProduction still resolves. It returns the DataSet when at least one row
            // comes back and null otherwise.
            try
            {
                // UNION drops identical rows, so a barcode whose live and archived rows carry the
                // same kiln values gives one row, while differing values give several.
                // KilnCarBatchNo is returned as text from both branches.
                string sql = @"select 
                                                                    KilnID,
                                                                   KilnCode,
                                                                    KilnName,
                                                                    KilnCarID,
                                                                    KilnCarCode,
                                                                    KilnCarName,
                                                                    to_char(KilnCarBatchNo) as KilnCarBatchNo,
                                                                    KilnCarPosition
                             from tp_pm_inproduction where barcode=:barcode
                             union
                             select 
                                                                    KilnID,
                                                                   KilnCode,
                                                                    KilnName,
                                                                    KilnCarID,
                                                                    KilnCarCode,
                                                                    KilnCarName,
                                                                     to_char(KilnCarBatchNo) as KilnCarBatchNo,
                                                                    KilnCarPosition
                             from TP_PM_InProductionTrash where barcode=:barcode
";
                IDataParameter[] paras = new IDataParameter[] { new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input)};
                DataSet result;
                result = oracleTrConn.GetSqlResultToDs(sql, paras);

                // Callers get null both when there is no table and when there are no rows, and
                // never receive an empty DataSet.
                if (result != null && result.Tables.Count > 0 && result.Tables[0].Rows.Count > 0)
                {
                    return result;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Any database error is rethrown to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// 取得条码的窑车信息
        /// </summary>
        /// <param name="oracleTrConn"></param>
        /// <param name="barcode"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        private static DataSet GetKilnCarInfo(Basics.DataAccess.IDBTransaction oracleTrConn, string barcode, Service.DataModels.SUserInfo sUserInfo)
        {
            // Same kiln-car columns as GetFinishCheckKilnCarInfo but from the live table only, so
            // an archived or unknown barcode returns null here.
            try
            {
                string sql = @"select 
                                                                    KilnID,
                                                                   KilnCode,
                                                                    KilnName,
                                                                    KilnCarID,
                                                                    KilnCarCode,
                                                                    KilnCarName,
                                                                    to_char(KilnCarBatchNo) as KilnCarBatchNo,
                                                                    KilnCarPosition
                             from tp_pm_inproduction where barcode=:barcode
            ";
                IDataParameter[] paras = new IDataParameter[] { new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input) };
                DataSet result;
                result = oracleTrConn.GetSqlResultToDs(sql, paras);

                // As in the reader above, null stands for both a missing table and zero rows.
                if (result != null && result.Tables.Count > 0 && result.Tables[0].Rows.Count > 0)
                {
                    return result;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Any database error is rethrown to the caller.
                throw ex;

            }

        }

        #endregion
    }
}
