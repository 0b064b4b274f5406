/*
 * Records single-point production for a batch of workpiece barcodes, and clears in-production
 * records either for a listed set of barcodes or for every record that matches a filter. The
 * production path runs inside a transaction supplied by the caller. For each barcode row it checks
 * the barcode, registers the producer and writes a production-data record. It then adds, updates
 * or finishes the in-production record according to the procedure's node type, and stops at the
 * first non-empty message a helper returns. The two clearing methods open their own Oracle
 * transaction, copy each affected tp_pm_inproduction row into tp_pm_inproduction_tmp with the
 * deleting user and time, then delete it from tp_pm_inproduction and tp_pm_productiondatain, and
 * commit only when some rows were affected. The copy must run before the deletes because it
 * selects from the rows being removed.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using static Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Basics.Library;
using Brisalin.LANLEVO.PRD.Service.CommonModuleLogic;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Oracle.DataAccess.Client;

#endregion Using Directives
namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    #region Class PMModuleLogicDAL

    public partial class PMModuleLogicDAL
    {
        /// <summary>
        /// 添加正常工件单点生产数据
        /// </summary>
        /// <param name="oracleTrConn"></param>
        /// <param name="procedure"></param>
        /// <param name="barcodeTable"></param>
        /// <param name="sUserInfo"></param>
        /// <param name="goodsID"></param> 
        /// <param name="goodsCode"></param> 
        /// <param name="goodsName"></param>
        /// <returns></returns>
        private static string AddNormalWorkPieceSinglePoint(IDBTransaction oracleTrConn, ProcedureEntity procedure, DataTable barcodeTable,
            SUserInfo sUserInfo, int goodsID, string goodsCode, string goodsName, string groutingUserCode, int? arvGroutingDailyDetailID,
            bool isSendBody = false)
        {
            // Returns an empty string when every row is processed, or the first non-empty message
            // from a check or write helper. Rows handled before that point have already been
            // written through the caller's transaction, and nothing here commits or rolls it back.
            // An empty barcode is thrown as an exception instead of returned.
            try
            {
                // The account date is read once and used for every row's producer and
                // production-data record.
                DateTime accountDate = CommonModuleLogic.CommonModuleLogic.GetAccountDate(oracleTrConn, sUserInfo); //账户日期
                string returnParam = string.Empty;
                // One GUID per call: every production record written by this call stores it as
                // CentralizedBatchNo, which ties the batch together.
                string centralizedBatchNo = Guid.NewGuid().ToString();//统一处理流水号
                // A 12-digit yyMMddHHmmss stamp of local time, a hyphen and the batch GUID. It is
                // computed once, so every finished-product record created in this call gets the
                // same serial.
                string flowSerialNo = DateTime.Now.ToString("yyMMddHHmmss-") + centralizedBatchNo;//成品条码流水号

                // Each row must carry Barcode, UserID, UserCode, UserName and LogoID columns.
                // Remarks and IsPublicBody are optional and checked with Columns.Contains, and
                // GroutingUserCode is read only when the procedure's ModelType is 5.
                foreach (DataRow dr in barcodeTable.Rows)
                {
                    string barcode = dr["Barcode"].ToString();
                    // A DBNull barcode also becomes an empty string here, so it ends the whole
                    // call with an exception rather than a returned message.
                    if (string.IsNullOrEmpty(barcode))
                    {
                        throw new Exception("传入的条码号为空");
                    }
                    //操作人            
                    int userID = Convert.ToInt32(dr["UserID"]);
                    string userCode = dr["UserCode"].ToString();

                    //制定一个ID
                    string id_sql = "select SEQ_PM_ProductionData_ID.nextval from dual";
                    // Takes the next value of the production-data sequence. The same ID becomes
                    // the production record's key, is handed to AddProducer, and links the
                    // in-production record back to that production record.
                    int ID = Convert.ToInt32(oracleTrConn.GetSqlResultToStr(id_sql));


                    // Reset from the argument on every row, so a by-reference change made by
                    // CheckBarcodeDeliverMud for one barcode does not carry over to the next row.
                    int? GroutingDailyDetailID = arvGroutingDailyDetailID;
                    // For barcode collection, the check helpers overwrite goodsID, goodsCode,
                    // goodsName and groutingUserCode through out parameters. The caller's values
                    // are therefore used only when CollectType is not 1, and in that case no
                    // per-barcode check is made.
                    if (procedure.CollectType == 1)  //条码
                    {
                        if (procedure.NodeType == 1)
                        {
                            // Start nodes use the mud-delivery check, which can also replace
                            // GroutingDailyDetailID by reference.
                            returnParam = CheckBarcodeDeliverMud(oracleTrConn, procedure.ProcedureID, barcode, out goodsID, out goodsCode, out goodsName, out groutingUserCode, sUserInfo, ref GroutingDailyDetailID);
                            if (!string.IsNullOrEmpty(returnParam))
                            {
                                // A non-empty message means the barcode failed its check. It is
                                // returned at once and later rows are not processed.
                                return returnParam;
                            }
                        }
                        else
                        {
                            // Other node types use CheckBarcode, which is not given
                            // GroutingDailyDetailID and so leaves the argument's value in place.
                            returnParam = CheckBarcode(oracleTrConn, procedure.ProcedureID, barcode, out goodsID, out goodsCode, out goodsName, out groutingUserCode, sUserInfo);
                            if (!string.IsNullOrEmpty(returnParam))
                            {
                                return returnParam;
                            }
                        }
                    }
                    else  //批
                    {

                    }


                    // Stays null unless AddProducer assigns it by reference, so a row that skips
                    // AddProducer is stored without a class setting.
                    int? classSettingID = null;
                    //添加操作人
                    if (procedure.ModelType == 5)//合格品验收转产返修当控制
                    {
                        // When the row's GroutingUserCode equals its UserCode, ignoring case, no
                        // producer is added. returnParam then still holds the empty string left by
                        // earlier steps, so the check below passes.
                        string resultcode = dr["GroutingUserCode"].ToString();
                        if (resultcode.ToLower() == userCode.ToLower())
                        {

                        }
                        else
                        {
                            // AddProducer is keyed by this row's sequence ID and may fill
                            // classSettingID by reference.
                            returnParam = AddProducer(oracleTrConn, accountDate, ID, userID, userCode, sUserInfo, ref classSettingID);
                        }
                    }
                    else
                    {
                        returnParam = AddProducer(oracleTrConn, accountDate, ID, userID, userCode, sUserInfo, ref classSettingID);

                    }

                    // A producer failure stops the call the same way as a failed barcode check.
                    if (!string.IsNullOrEmpty(returnParam))
                    {
                        return returnParam;
                    }

                    // 添加数据
                    ProductionDataEntity productionData = new ProductionDataEntity();
                    if (barcodeTable.Columns.Contains("Remarks"))
                    {
                        // Concatenating with an empty string turns a DBNull remark into an empty
                        // string instead of throwing.
                        productionData.Remarks = dr["Remarks"] + "";//备注
                    }
                    // Holds the value possibly replaced by CheckBarcodeDeliverMud for this
                    // barcode.
                    productionData.GroutingDailyDetailID = GroutingDailyDetailID;
                    productionData.ClassesSettingID = classSettingID;
                    productionData.ProductionDataID = ID;  //id
                    productionData.Barcode = barcode; // 条码
                    productionData.CentralizedBatchNo = centralizedBatchNo;// 批次号统一
                    productionData.ProductionLineID = procedure.ProductionLineID;// 生产线编号
                    productionData.ProductionLineCode = procedure.ProductionlineCode;
                    productionData.ProductionLineName = procedure.ProductionlineName;
                    productionData.CompleteProcedureID = procedure.ProcedureID;// 工序ID
                    productionData.ProcedureCode = procedure.ProcedureCode;// 工序编号
                    productionData.ProcedureName = procedure.ProcedureName;// 工序名
                    productionData.ProcedureModel = procedure.ProcedureModel;// 工序模块
                    productionData.ModelType = procedure.ModelType;
                    productionData.NodeType = procedure.NodeType;
                    productionData.PieceType = procedure.PieceType;
                    // LogoID is left unset when the column value is empty or DBNull.
                    if (dr["LogoID"].ToString() != "")
                    {
                        productionData.LogoID = Convert.ToInt32(dr["LogoID"]); //标识
                    }
                    // Ordinary procedures store DefectFlag 1 and set IsReFire to 0 only when
                    // isSendBody is true. Special-rework procedures store IsReFire 6 and
                    // DefectFlag 2. Both branches clear ReworkProcedureID.
                    if (procedure.IsSpecialRework == 0)
                    {
                        productionData.DefectFlag = 1;
                        productionData.ReworkProcedureID = null;
                        if (isSendBody)
                        {
                            productionData.IsReFire = 0;
                            productionData.DefectFlag = 1;
                        }
                    }
                    else
                    {
                        productionData.IsReFire = 6;
                        productionData.ReworkProcedureID = null;
                        productionData.DefectFlag = 2;
                    }

                    // When the table has an IsPublicBody column, its value is used for every row;
                    // otherwise the flag is looked up from each barcode.
                    if (barcodeTable.Columns.Contains("IsPublicBody"))
                    {
                        productionData.IsPublicBody = Convert.ToInt32(dr["IsPublicBody"]);
                    }
                    else
                    {
                        productionData.IsPublicBody = IsPubilcByBarCode(oracleTrConn, barcode);
                    }
                    productionData.OrganizationID = procedure.OrganizationID;
                    productionData.GoodsID = goodsID;  // 为匣钵编号   

                    productionData.GoodsCode = goodsCode;
                    productionData.GoodsName = goodsName;

                    productionData.UserID = userID; // 操作人
                    productionData.UserCode = dr["UserCode"].ToString();  // 操作人
                    productionData.UserName = dr["UserName"].ToString();  // 操作人
                    // Filled by the production-data helper. Only the start-node path converts it,
                    // into SpecialRepairflag, so there it must hold an integer string.
                    string returnValue = "0";
                    // Set only by AddProductionDataDeliverMud and handed on to AddInProduction. It
                    // stays null on every other path.
                    DataSet inpruductionDataSet = null;
                    var nodeType = procedure.NodeType;
                    if (nodeType == 1)
                    {
                        // When IsNodeBegin returns 0, the start node is treated as an ordinary
                        // node for this row only; later rows start again from the procedure's own
                        // node type.
                        int isFirst = IsNodeBegin(oracleTrConn, productionData.Barcode);
                        if (isFirst == 0)
                        {
                            nodeType = 2;
                        }
                    }
                    // From here nodeType selects one of three outcomes. With 1, production data is
                    // added and a new in-production record is created. With 2, production data is
                    // added and the in-production record is updated. Any other value adds
                    // production data, adds a finished-product record and deletes the
                    // in-production record.
                    if (nodeType == 1)
                    {
                        // The start-node variant also returns a data set, which AddInProduction
                        // receives below.
                        returnParam = AddProductionDataDeliverMud(oracleTrConn, accountDate, productionData, sUserInfo, out returnValue, out inpruductionDataSet, isSendBody);
                    }
                    else
                    {
                        returnParam = AddProductionData(oracleTrConn, accountDate, productionData, sUserInfo, out returnValue, isSendBody);
                    }
                    //添加生产数据
                    if (!string.IsNullOrEmpty(returnParam))
                    {
                        return returnParam;
                    }

                    if (nodeType == 1)
                    {
                        //添加在制品
                        InProductionEntity inProductionEntity = new InProductionEntity();
                        // The new record points both FlowProcedureID and ProcedureID at the
                        // current procedure, and links to the production record through the
                        // sequence ID.
                        inProductionEntity.BarCode = barcode;
                        inProductionEntity.FlowProcedureID = procedure.ProcedureID;
                        inProductionEntity.ProcedureID = procedure.ProcedureID;
                        inProductionEntity.ProcedureModel = procedure.ProcedureModel;
                        inProductionEntity.ModelType = procedure.ModelType;
                        // Convert.ToInt32 on a string gives 0 for null and throws FormatException
                        // for text that is not an integer.
                        inProductionEntity.SpecialRepairflag = Convert.ToInt32(returnValue);  // 通过是否多次装钵操作判定
                        inProductionEntity.ProductionDataID = ID;   //关联的工序数据活动ID
                        inProductionEntity.IsPublicBody = productionData.IsPublicBody; // 是否为匣体
                        inProductionEntity.UserID = userID;
                        returnParam = AddInProduction(oracleTrConn, inProductionEntity, sUserInfo, inpruductionDataSet, isSendBody);
                        if (!string.IsNullOrEmpty(returnParam))
                        {
                            return returnParam;
                        }

                    }
                    else if (nodeType == 2)
                    {
                        // The update carries the same procedure, production-data ID and user as
                        // the start-node insert, plus LogoID and the rework flags.
                        InProductionEntity inProductionEntity = new InProductionEntity();
                        inProductionEntity.BarCode = barcode;
                        inProductionEntity.FlowProcedureID = procedure.ProcedureID;
                        inProductionEntity.ProcedureID = procedure.ProcedureID;
                        inProductionEntity.ProductionDataID = ID;   //关联的工序数据活动ID
                        inProductionEntity.ProcedureModel = procedure.ProcedureModel;
                        inProductionEntity.ModelType = procedure.ModelType;
                        // A LogoID of 0 is sent as null rather than 0.
                        inProductionEntity.LogoID = productionData.LogoID == 0 ? null : productionData.LogoID;
                        inProductionEntity.UserID = userID;
                        // Unlike the production record, the in-production record gets DefectFlag 1
                        // in both cases; only IsReFire 6 marks special rework here.
                        if (procedure.IsSpecialRework == 0)
                        {
                            inProductionEntity.DefectFlag = 1;
                        }
                        else
                        {
                            inProductionEntity.IsReFire = 6;
                            inProductionEntity.DefectFlag = 1;
                        }
                        inProductionEntity.IsPublicBody = productionData.IsPublicBody; // 是否为匣体
                        returnParam = UpdateInProduction(oracleTrConn, inProductionEntity, sUserInfo);
                        if (!string.IsNullOrEmpty(returnParam))
                        {
                            return returnParam;
                        }
                    }
                    else
                    {
                        //添加到成品条码中
                        FinishedProductEntity finishedBarCode = new FinishedProductEntity();
                        // Reached for any node type other than 1 or 2, and finishes the barcode.
                        finishedBarCode.BarCode = barcode;  // 条码
                        finishedBarCode.LogoID = productionData.LogoID;
                        // flowSerialNo is shared by every barcode finished in this call.
                        returnParam =
                            AddFinishedProduct(oracleTrConn, finishedBarCode, sUserInfo, flowSerialNo);
                        if (!string.IsNullOrEmpty(returnParam))
                        {
                            return returnParam;
                        }

                        //从在制品表中删除
                        InProductionEntity inProductionEntity = new InProductionEntity();
                        // Only the barcode is set, so the record to delete is identified by
                        // barcode alone. The delete runs only after AddFinishedProduct succeeded,
                        // so a failed finished-product insert leaves the in-production record in
                        // place.
                        inProductionEntity.BarCode = barcode;
                        returnParam = DeleteInProduction(oracleTrConn, inProductionEntity, true, sUserInfo);
                        if (!string.IsNullOrEmpty(returnParam))
                        {
                            return returnParam;
                        }
                    }
                }
                // Empty here when every row succeeded, and also when the table has no rows.
                return returnParam;
            }
            catch (Exception ex)
            {
                // Every exception, including the empty-barcode one, goes back to the caller
                // without any rollback of the transaction passed in.
                throw ex;
            }
        }
        /// <summary>
        /// 保存在制品数据
        /// </summary>
        /// <param name="barcodes"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static int SaveClearInproduction(string barcodes, SUserInfo sUserInfo)
        {
            // Accumulates affected-row counts across all statements and barcodes. It is
            // overwritten with -1 when a barcode has a rework flag and -2 when it is scrapped.
            // Only a positive total is committed.
            int result = 0;
            // A dedicated transaction that this method commits or rolls back itself.
            IDBTransaction oracleConn =
            ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                string sql = "";
                // Barcodes arrive as one comma-separated string and are not trimmed. Spaces around
                // a comma become part of a barcode, and an empty input yields one empty barcode.
                string[] barcodeList = barcodes.Split(',');
                OracleParameter[] oracleParameters = null;
                for (int i = 0; i < barcodeList.Length; i++)
                {

                    sql = @"select p.modeltype from tp_pm_inproduction p where  p.barcode = :barcode";
                    oracleParameters = new OracleParameter[]
                                           {
                                               new OracleParameter(":barcode", OracleDbType.Varchar2, barcodeList[i],
                                                                   ParameterDirection.Input)

                                           };
                    // A barcode with no in-production record returns an empty result here and
                    // still goes on to the flag checks and statements below.
                    string moduletyle = oracleConn.GetSqlResultToStr(sql, oracleParameters);
                    if (!string.IsNullOrWhiteSpace(moduletyle))
                    {
                        // MouldLoad, SagLoad and DryLoad records are skipped without changing
                        // result; the remaining barcodes are still processed.
                        switch ((ProcedureModelType)Convert.ToInt32(moduletyle))
                        {
                            case ProcedureModelType.MouldLoad:
                            case ProcedureModelType.SagLoad:
                            case ProcedureModelType.DryLoad:
                                continue;
                        }
                    }                  
                    sql = @"select IsReworkFlag,InScrapFlag from tp_pm_inproduction p where  p.barcode = :barcode";
                    oracleParameters = new OracleParameter[]
                                           {
                                               new OracleParameter(":barcode", OracleDbType.Varchar2, barcodeList[i],
                                                                   ParameterDirection.Input)

                                           };
                    DataSet data = oracleConn.GetSqlResultToDs(sql, oracleParameters);
                    // Example: for barcodes A and B, suppose A copies 1 row and deletes 1
                    // in-production and 2 production-data rows, so result is 4. If B then has
                    // IsReworkFlag 1, result becomes -1, the loop stops, and the rollback below
                    // also undoes A.
                    if (data != null && data.Tables[0].Rows.Count > 0)
                    {
                        //有返修数据不允许清除
                        if (data.Tables[0].Rows[0]["IsReworkFlag"] + "" != "0")
                        {
                            result = -1;
                            break;
                        }
                        // Only a scrap flag of exactly "1" blocks clearing. The rework check runs
                        // first, so a barcode with both flags yields -1.
                        if (data.Tables[0].Rows[0]["InScrapFlag"] + "" == "1")
                        {
                            result = -2;
                            break;
                        }
                    }
                    // Copies the whole record into tp_pm_inproduction_tmp before it is deleted.
                    // InScrapFlag is stored in trashflag, sysdate in Deletedtime, the current
                    // user's ID in DELETEDUSERID and the user code in DELETEDUSERCODE.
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
                            INSCRAPFLAG,
                            sysdate,
                            logoid,
                            IsReworkFlag,
                            SemiCheckID,
                            " + sUserInfo.UserID + ",:deletedusercode from tp_pm_inproduction p where p.barcode = :barcode";
                    // The parameters are listed in the order their placeholders appear in the
                    // statement: the user code first, then the barcode.
                    OracleParameter[] insertParameters = new OracleParameter[]
                                           {
                                               new OracleParameter(":deletedusercode", OracleDbType.Varchar2, sUserInfo.UserCode ?? string.Empty,
                                                                   ParameterDirection.Input),
                                               new OracleParameter(":barcode", OracleDbType.Varchar2, barcodeList[i],
                                                                   ParameterDirection.Input)
                                           };
                    // The copy must run before the deletes because it selects from
                    // tp_pm_inproduction. Each statement's affected-row count is added to result.
                    result += oracleConn.ExecuteNonQuery(sql, insertParameters);
                    sql = @"delete from tp_pm_inproduction p where p.barcode =:barcode";
                    // Reuses the barcode parameter array built for the flag query.
                    result += oracleConn.ExecuteNonQuery(sql, oracleParameters);
                    // Production-data rows for the barcode are removed even when the barcode had
                    // no in-production row, so such a barcode can still make result positive.
                    sql = @"delete from tp_pm_productiondatain p where p.barcode =:barcode";
                    result += oracleConn.ExecuteNonQuery(sql, oracleParameters);
                }

                // A total of 0 means nothing was copied or deleted, and a negative code means a
                // barcode was refused. Either way every barcode of the call is rolled back.
                if (result > 0)
                {
                    oracleConn.Commit();
                    oracleConn.Disconnect();
                }
                else
                {
                    oracleConn.Rollback();
                    oracleConn.Disconnect();
                }
            }
            catch (Exception ex)
            {
                // Rolls back only if the connection is still open, then rethrows.
                if (oracleConn.ConnState == ConnectionState.Open)
                {
                    oracleConn.Rollback();
                    oracleConn.Disconnect();
                }
                throw ex;
            }
            finally
            {
                // Closes the connection if it is still open after commit, rollback or an
                // exception.
                if (oracleConn.ConnState == ConnectionState.Open)
                    oracleConn.Disconnect();
            }
            // The summed count, -1, -2, or 0 when nothing matched.
            return result;
        }
        /// <summary>
        /// 批量清除在制品
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static int SaveClearAllInproduction(SUserInfo user, RPT010401_SE se)
        {
            // Total rows copied and deleted by the three statements. A non-zero total is
            // committed.
            int result = 0;
            IDBTransaction oracleConn = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {

                List<OracleParameter> oracleParameterList = new List<OracleParameter>();

                // The base query selects barcodes of records with ValueFlag '1' in the user's
                // account whose modeltype is not 1, 2 or 3. The filters below are appended as AND
                // clauses to this same text, which is then embedded as an IN subquery in all three
                // statements.
                StringBuilder selectSql = new StringBuilder(GetClearInproductionData(user.AccountID));

                // With se null no filter is added, so records with scrap or rework flags match as
                // well.
                if (se != null)
                {
                    if (!string.IsNullOrEmpty(se.ProductionLineIDS))
                    {
                        selectSql.Append("  AND instr(','||:ProductionLineIDS||',',','||TP_PM_InProduction.ProductionLineID||',')>0 ");
                        oracleParameterList.Add(new OracleParameter(":ProductionLineIDS", OracleDbType.Varchar2, se.ProductionLineIDS, ParameterDirection.Input));
                    }
                    if (!string.IsNullOrEmpty(se.ProcedureIDS))
                    {
                        selectSql.Append("  AND instr(','||:ProcedureIDS||',',','||TP_PM_InProduction.ProcedureID||',')>0 ");
                        oracleParameterList.Add(new OracleParameter(":ProcedureIDS", OracleDbType.Varchar2, se.ProcedureIDS, ParameterDirection.Input));
                    }
                    if (se.UpdateTimeStart.HasValue)
                    {
                        // The start and end bounds on Proceduretime are each optional and each
                        // inclusive.
                        selectSql.Append("  AND TP_PM_InProduction.Proceduretime >= :UpdateTimeStart ");
                        oracleParameterList.Add(new OracleParameter(":UpdateTimeStart", OracleDbType.Date, se.UpdateTimeStart.Value, ParameterDirection.Input));
                    }
                    if (se.UpdateTimeEnd.HasValue)
                    {
                        selectSql.Append("  AND TP_PM_InProduction.Proceduretime <= :UpdateTimeEnd ");
                        oracleParameterList.Add(new OracleParameter(":UpdateTimeEnd", OracleDbType.Date, se.UpdateTimeEnd.Value, ParameterDirection.Input));
                    }
                    // inscrapflag 0 keeps only records that are not scrapped. Any other value
                    // allows flags 0 and 1, so records with other flag values are still excluded.
                    if (se.inscrapflag == 0)//不含废品
                    {
                        selectSql.Append("  AND TP_PM_InProduction.inscrapflag=0  ");
                    }
                    else//含废品
                    {
                        selectSql.Append("  AND TP_PM_InProduction.inscrapflag in (0,1)  ");
                    }
                    // IsReworkFlag 0 keeps only records without a rework flag. Any other value
                    // adds no condition, so records with a rework flag are cleared too.
                    if (se.IsReworkFlag == 0)
                    {
                        selectSql.Append("  AND TP_PM_InProduction.IsReworkFlag=0  ");
                    }
                    else
                    {
                    }

                }

                // The same column copy as the single-barcode clear, applied to every barcode the
                // subquery returns.
                string sql = @"insert into tp_pm_inproduction_tmp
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
                                                    INSCRAPFLAG,
                                                    sysdate,
                                                    logoid,
                                                    IsReworkFlag,
                                                    SemiCheckID," + user.UserID + ",:DeletedUserCode from tp_pm_inproduction p where p.barcode in (" + selectSql.ToString() + ")";

                // The user-code parameter comes first because its placeholder precedes the
                // subquery's placeholders in the statement. The filter parameters follow in the
                // order they were appended.
                List<OracleParameter> insertParameterList = new List<OracleParameter>();
                insertParameterList.Add(new OracleParameter(":DeletedUserCode", OracleDbType.Varchar2, user.UserCode ?? string.Empty, ParameterDirection.Input));
                insertParameterList.AddRange(oracleParameterList);
                result += oracleConn.ExecuteNonQuery(sql, insertParameterList.ToArray());

                // Production-data rows are deleted before in-production rows because the subquery
                // reads tp_pm_inproduction. Deleting those rows first would leave this statement
                // matching nothing.
                sql = "delete from tp_pm_productiondatain p where p.barcode in (" + selectSql.ToString() + ")";
                result += oracleConn.ExecuteNonQuery(sql, oracleParameterList.ToArray());
                // Runs last for the same reason: once these rows are gone, the subquery returns no
                // barcodes.
                sql = "delete from tp_pm_inproduction p where p.barcode in (" + selectSql.ToString() + ")";
                result += oracleConn.ExecuteNonQuery(sql, oracleParameterList.ToArray());

                // Rolls back only when nothing was affected. There are no refusal codes here, so
                // records with rework or scrap flags are cleared whenever the filters let them
                // through.
                if (result == 0)
                {
                    oracleConn.Rollback();
                    oracleConn.Disconnect();
                }
                else
                {
                    oracleConn.Commit();
                    oracleConn.Disconnect();
                }

            }
            catch (Exception ex)
            {
                // On an exception, rolls back only if the connection is still open, then rethrows.
                if (oracleConn.ConnState == ConnectionState.Open)
                {
                    oracleConn.Rollback();
                    oracleConn.Disconnect();
                }
                throw ex;
            }
            // The summed count; 0 means no record matched.
            return result;
        }

        /// <summary>
        /// Returns the base barcode subquery with the account ID written into the text. It ends
        /// with a plain condition so that callers can append further AND clauses.
        /// </summary>
        private static string GetClearInproductionData(int accountid)
        {
            string sql = @"SELECT   TP_PM_InProduction.BarCode   FROM TP_PM_InProduction   Where TP_PM_InProduction.ValueFlag = '1'   and TP_PM_InProduction.modeltype not in (1,2,3)  and TP_PM_InProduction.AccountID= " + accountid + "";
            return sql;
        }
    }
    #endregion Class PMModuleLogicDAL
}
