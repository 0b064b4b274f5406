/*
 * Records a batch of barcodes passing a procedure normally, inside one shared Oracle transaction,
 * and writes the scrap and responsibility rows that a defect can cause. AddNormalCheck handles
 * each barcode in turn. Redo items are first moved back from the in-production trash table. The
 * barcode is then checked, a production-data ID is drawn from a sequence, producer and
 * production-data rows are written, and defects are added. The first scrap-responsible defect
 * creates one scrap row, may add responsibility rows through AddResponProcedure, and removes the
 * item from in-production; otherwise node type and goods level decide whether in-production is
 * updated or a finished product is created. AddScrapProductRejectToReject builds a scrap row from
 * a trash row.
 */
using System.Data;
using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using Brisalin.LANLEVO.PRD.Service.CommonModuleLogic;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Oracle.DataAccess.Client;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using System;
using System.Linq;
namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    /// <summary>
    ///  PMModuleLogicDAL
    /// </summary>
    public partial class PMModuleLogicDAL
    {
        #region 半成品正常过站
        /// <summary>
        /// 半成品正常过站
        /// </summary>
        /// <param name="dbTransaction"></param>
        /// <param name="procedure"></param>
        /// <param name="productionDataEntitys"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        private static string AddNormalCheck(IDBTransaction oracleTrConn, ProcedureEntity procedure, ProductionDataEntity[] productionDataEntitys, SUserInfo sUserInfo)
        {
            // Holds the message of the latest step; most steps return an empty or null string on
            // success, and a non-empty value makes the method return it at once.
            string result = "";
            // The account date is read once and reused for every barcode, so all production, scrap
            // and audit dates in one call share the same day.
            DateTime accountDate = CommonModuleLogic.CommonModuleLogic.GetAccountDate(oracleTrConn, sUserInfo);
            //添加集体批号；
            string centralizedBatchNo = System.Guid.NewGuid().ToString();
            // Gives all finished products created by this call one shared batch key: a 12-digit
            // local timestamp, a hyphen, then the 36-character GUID, 49 characters in total. The
            // plain GUID in centralizedBatchNo is stamped on each production-data entity instead.
            string unionCentralizedBatchNo = DateTime.Now.ToString("yyMMddHHmmss-") + centralizedBatchNo;
            //获取带价值等级的条码的等级ID
            var parame = "select GoodsLevelID,GoodsLevelTypeID from TP_MST_GoodsLevel where AccountID=:accountID and ValueFlag=1";
            var goodsLevelDt = oracleTrConn.GetSqlResultToDt(parame,new OracleParameter(":accountID",sUserInfo.AccountID));
            
            // Barcodes are processed in array order on the same transaction; writes made for
            // earlier barcodes stay on it when a later barcode returns an error message.
            foreach (ProductionDataEntity p in productionDataEntitys)
            {
                // A null or empty barcode throws instead of returning a message, so it breaks off
                // the whole batch through the exception path.
                if (string.IsNullOrEmpty(p.Barcode))
                {
                    throw new Exception("传入的条码号为空");
                }
                if (p.ProductionDataID != 0)//当重做保存的时候的行为操作；1：在废品表删除，2：加入在制，3：从在制回收站删除；
                {
                    // Any message from removing the substandard record stops the whole batch
                    // before the trash table is touched.
                    result = PMModuleLogicDAL.DeleteSubstandardToSubstandardByID(oracleTrConn, p.ProductionDataID, p.Barcode, sUserInfo);
                    if (!string.IsNullOrEmpty(result))
                    {
                        return result;
                    }
                    // Sets ValueFlag to 0 on every scrap row for this barcode, not only the latest
                    // one, so earlier scrap records of the item stop counting as active.
                    string sql = @"update tp_pm_scrapproduct set ValueFlag=0
                                   where tp_pm_scrapproduct.barcode=:barcode";
                    oracleTrConn.ExecuteNonQuery(sql, new OracleParameter(":barcode", OracleDbType.Varchar2, p.Barcode,
                                                                      ParameterDirection.Input));
                    // The copy takes every column from the trash row unchanged, except
                    // UpdateUserID, which becomes the current user, and ProcedureTime, which
                    // becomes sysdate.
                    sql = @"insert into TP_PM_InProduction(BARCODE, PRODUCTIONLINEID, PRODUCTIONLINECODE, PRODUCTIONLINENAME, 
                                                    PROCEDUREMODEL, MODELTYPE, REWORKPROCEDUREID, 
                                                    ISPUBLICBODY, GOODSID, GOODSCODE, GOODSNAME, 
                                                    USERID, GROUTINGDAILYID, GROUTINGDAILYDETAILID, GROUTINGDATE, 
                                                    GROUTINGLINEID, GROUTINGLINECODE, GROUTINGLINENAME, GMOULDTYPEID, 
                                                    CANMANYTIMES, GROUTINGLINEDETAILID, GROUTINGMOULDCODE, MOULDCODE, 
                                                    REMARKS, ACCOUNTID, VALUEFLAG, CREATETIME, 
                                                    CREATEUSERID, UPDATETIME, UPDATEUSERID,
                                                    ISREFIRE, GOODSLEVELID, GOODSLEVELTYPEID, DEFECTFLAG, 
                                                     GROUTINGUSERID, GROUTINGUSERCODE, GROUTINGNUM, 
                                                    KILNID, KILNCODE, KILNNAME, KILNCARID, 
                                                    KILNCARCODE, KILNCARNAME, KILNCARBATCHNO, KILNCARPOSITION,SpecialRepairFlag,FlowProcedureID
                                                    ,FlowProcedureTime,ProcedureID,ProcedureTime,ProductionDataID,logoid,IsReworkFlag,SemiCheckID) 
                                           select BARCODE, PRODUCTIONLINEID, PRODUCTIONLINECODE, PRODUCTIONLINENAME, 
                                                PROCEDUREMODEL, MODELTYPE, REWORKPROCEDUREID, 
                                                ISPUBLICBODY, GOODSID, GOODSCODE, GOODSNAME, 
                                                USERID, GROUTINGDAILYID, GROUTINGDAILYDETAILID, GROUTINGDATE, 
                                                GROUTINGLINEID, GROUTINGLINECODE, GROUTINGLINENAME, GMOULDTYPEID, 
                                                CANMANYTIMES, GROUTINGLINEDETAILID, GROUTINGMOULDCODE, MOULDCODE, 
                                                REMARKS, ACCOUNTID, VALUEFLAG, CREATETIME, 
                                                CREATEUSERID, UPDATETIME,  :UpdateUserID,
                                                ISREFIRE, GOODSLEVELID, GOODSLEVELTYPEID, DEFECTFLAG, 
                                                 GROUTINGUSERID, GROUTINGUSERCODE, GROUTINGNUM, 
                                                KILNID, KILNCODE, KILNNAME, KILNCARID, 
                                                KILNCARCODE, KILNCARNAME, KILNCARBATCHNO, KILNCARPOSITION,SpecialRepairFlag,FlowProcedureID ,
                                                FlowProcedureTime,ProcedureID,sysdate,ProductionDataID,logoid,IsReworkFlag,SemiCheckID
                                                from TP_PM_InProductionTrash where barcode=:barcode ";

                    // Both parameters are named and bound with explicit Oracle types and
                    // direction; :UpdateUserID carries sUserInfo.UserID into the select list of
                    // the copy.
                    var paramsArry = new IDataParameter[]
                                        {
                                            new OracleParameter(":UpdateUserID", OracleDbType.Int32, sUserInfo.UserID,
                                                                ParameterDirection.Input),
                                            new OracleParameter(":barcode", OracleDbType.Varchar2, p.Barcode,
                                                                ParameterDirection.Input)
                                        };
                    oracleTrConn.ExecuteNonQuery(sql, paramsArry);
                    // Removes the trash row only after its data has been copied, so the barcode
                    // ends up in just one of the two tables.
                    sql = @"delete from TP_PM_InProductionTrash where barcode=:barcode ";
                    oracleTrConn.ExecuteNonQuery(sql, new OracleParameter(":barcode", OracleDbType.Varchar2, p.Barcode,
                                                                          ParameterDirection.Input));

                }

                //检查条码号
                int goodsID = 0;
                string goodsCode = string.Empty;
                string goodsName = string.Empty;
                string goodsModel = string.Empty;


                // For a new item a failed check returns its message at once. For a redo item the
                // message is ignored and processing goes on, since the item was just restored from
                // the trash table in the block above.
                result = CheckBarcode(oracleTrConn, procedure.ProcedureID, p.Barcode, out goodsID, out goodsCode, out goodsName, out goodsModel, sUserInfo);
                if (!string.IsNullOrEmpty(result))
                {
                    if (p.ProductionDataID == 0)
                        return result;
                }

                // Draws the next value of the production-data sequence. The same ID links the
                // producer, production-data, in-production, defect, scrap and responsibility rows
                // written for this barcode.
                string sqlGetProductionDataID = "select SEQ_PM_ProductionData_ID.nextval from dual";
                string strProductionDataID = oracleTrConn.GetSqlResultToStr(sqlGetProductionDataID, null);
                int ProductionDataID = 0;
                if (!string.IsNullOrEmpty(strProductionDataID))
                {
                    ProductionDataID = int.Parse(strProductionDataID);
                }
                else
                {
                    return string.Format(Brisalin.LANLEVO.PRD.Basics.BaseResources.Messages.MSG_CMN_W001, "条码", "保存");
                }
                int? classesSettingID = null;
                result = AddProducer(oracleTrConn, accountDate, ProductionDataID, p.UserID, p.UserName, sUserInfo, ref classesSettingID);
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }

                // From here the entity is stamped with the new ID, the procedure's line and node
                // data and the checked goods data, before it is handed to the production-data
                // writers below.
                p.ClassesSettingID = classesSettingID;
                p.ProductionDataID = Convert.ToInt32(strProductionDataID);
                p.CentralizedBatchNo = centralizedBatchNo;
                p.ProductionLineID = procedure.ProductionLineID;
                p.ProductionLineCode = procedure.ProductionlineCode;
                p.ProductionLineName = procedure.ProductionlineName;
                p.CompleteProcedureID = procedure.ProcedureID;
                p.ProcedureID = procedure.ProcedureID;
                p.ProcedureCode = procedure.ProcedureCode;
                p.ProcedureName = procedure.ProcedureName;
                p.ProcedureModel = procedure.ProcedureModel;
                p.ModelType = procedure.ModelType;
                p.NodeType = procedure.NodeType;
                // Public-body status is looked up from the barcode itself, not taken from the
                // caller's entity.
                p.IsPublicBody = IsPubilcByBarCode(oracleTrConn, p.Barcode);
                // Every item passing through this path is recorded as not refired and with goods
                // grade 1.
                p.IsReFire = 0;
                p.GoodsGrade = 1;
                p.OrganizationID = procedure.OrganizationID;
                p.GoodsID = goodsID;
                p.GoodsCode = goodsCode;
                p.GoodsName = goodsName;

                p.GoodsLevelID = p.GoodsLevelID ;
                p.GoodsLevelTypeID = p.GoodsLevelTypeID ;
                string gmouldCode = "0";
                System.Data.DataSet gDataSet = null;
                var nodeType = procedure.NodeType;
                if (nodeType == 1)
                {
                    // IsNodeBegin returning 0 moves this item's node type from 1 to 2 for the
                    // rest of its handling. Only a local copy is changed, so each later barcode
                    // in the batch starts again from the procedure's own NodeType.
                    int j = PMModuleLogicDAL.IsNodeBegin(oracleTrConn, p.Barcode);
                    if (j == 0)
                    {
                        nodeType = 2;
                    }
                }

                if (nodeType == 1)
                {
                    result = PMModuleLogicDAL.AddProductionDataDeliverMud(oracleTrConn, accountDate, p, sUserInfo, out gmouldCode, out gDataSet, false);

                }
                else
                {
                    result = PMModuleLogicDAL.AddProductionData(oracleTrConn, accountDate, p, sUserInfo, out gmouldCode, false);
                }
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
                if (p.ProductionDefects == null || p.ProductionDefects.Count == 0)//如果没有不良信息，默认到位
                {
                    p.DefectFlag = (short)(Constant.DefectFlag.OK);
                }
                // DataTable.Select builds a filter such as "GoodsLevelTypeID=3" for a level type
                // of 3; the GoodsLevelID of the first matching row replaces the entity's own. With
                // no matching row the array is empty and the index throws.
                DataRow[] levelrow = goodsLevelDt.Select("GoodsLevelTypeID=" + p.GoodsLevelTypeID);
                p.GoodsLevelID = Convert.ToInt32(levelrow[0]["GoodsLevelID"]);

                //1.0,预处理烧成上线之前的链接
                if (nodeType == 1)
                {

                    // Only the node-type-1 path creates the in-production row here; on other paths
                    // the barcode already has one, which the later update or delete acts on.
                    InProductionEntity inModel = new InProductionEntity();
                    inModel.ProductionDataID = p.ProductionDataID;
                    inModel.BarCode = p.Barcode;
                    inModel.FlowProcedureID = procedure.ProcedureID;
                    inModel.ProcedureID = procedure.ProcedureID;
                    
                    inModel.ProductionDataID = ProductionDataID;
                    inModel.ProcedureModel = procedure.ProcedureModel;
                    inModel.ModelType = procedure.ModelType;
                    inModel.IsPublicBody = 0;
                    inModel.UserID = p.UserID;
                    result = PMModuleLogicDAL.AddInProduction(oracleTrConn, inModel, sUserInfo, gDataSet, false);

                    if (!string.IsNullOrEmpty(result))
                    {
                        return result;
                    }
                }
                // Becomes true at the first scrap-responsible defect. This keeps the scrap row to
                // at most one per barcode, even when several defects carry the flag, and it makes
                // block 1.2 skip a scrapped item.
                bool scrapResonFlag = false;
                #region 1.1.1检查检查不良信息，产生废品信息
                if (p.ProductionDefects != null)
                {

                    // Each defect is stamped with the new production-data ID, the procedure's line
                    // and procedure data, and the operator and goods data from the entity, then
                    // written by AddDefect.
                    foreach (ProductionDefectEntity defectModel in p.ProductionDefects)
                    {
                        defectModel.ProductionDataID = ProductionDataID;
                        defectModel.BarCode = p.Barcode;
                        defectModel.ProductionLineID = procedure.ProductionLineID;
                        defectModel.ProductionLineCode = procedure.ProductionlineCode;
                        defectModel.ProductionLineName = procedure.ProductionlineName;
                        defectModel.ProcedureID = procedure.ProcedureID;
                        defectModel.ProcedureCode = procedure.ProcedureCode;
                        defectModel.ProcedureName = procedure.ProcedureName;
                        defectModel.UserID = p.UserID;
                        defectModel.UserCode = p.UserCode;
                        defectModel.UserName = p.UserName;
                        defectModel.GoodsID = p.GoodsID;
                        defectModel.GoodsCode = p.GoodsCode;
                        defectModel.GoodsName = p.GoodsName;
                        defectModel.Remarks = p.Remarks;
                        defectModel.ScrapResponFlag = string.IsNullOrEmpty(defectModel.ScrapResponFlag)
                                                          ? "0"
                                                          : defectModel.ScrapResponFlag;
                        result = AddDefect(oracleTrConn, defectModel, sUserInfo);
                        if (!string.IsNullOrEmpty(result))
                        {
                            return result;
                        }
                        // Defects after the first scrap-responsible one are still written by
                        // AddDefect, but they create no further scrap, responsibility or delete
                        // rows.
                        if (!scrapResonFlag)
                        {
                            if (defectModel.ScrapResponFlag == "1")
                            {
                                scrapResonFlag = true;
                                ScrapProductEntity scrapPModel = new ScrapProductEntity();
                                scrapPModel.BarCode = p.Barcode;
                                scrapPModel.ScrapType = (short?)(Constant.ScrapType.ProductionRelation).GetHashCode();

                                // At the clinker-off node the scrap is charged as technology
                                // responsibility; at every other node it is charged as production
                                // responsibility.
                                if (nodeType == (short)Constant.ProcedureNodeType.ClinkerOff)
                                {
                                    scrapPModel.ResponType = Constant.ScrapResponType.TechnologyResponsibility.GetHashCode();
                                }
                                else
                                {
                                    scrapPModel.ResponType = Constant.ScrapResponType.ProductionResponsibility.GetHashCode();
                                }
                                scrapPModel.ScrapDate = accountDate;
                                scrapPModel.Rreason = Constant.SCRAPTYPE_WASTE; //报废原因;
                                scrapPModel.Remarks = defectModel.Remarks;
                                scrapPModel.AuditStatus = (short)Constant.AuditStatus.Passed;
                                scrapPModel.Auditor = sUserInfo.UserID;
                                scrapPModel.AuditlDate = accountDate;
                                scrapPModel.AccountDate = accountDate;
                                scrapPModel.GoodsLevelID = p.GoodsLevelID;
                                scrapPModel.GoodsLevelTypeID = p.GoodsLevelTypeID;
                                string sqlGetScrapProductID = "select SEQ_PM_ScrapProduct_ID.nextval from dual";
                                string strScrapProductID = oracleTrConn.GetSqlResultToStr(sqlGetScrapProductID, null);
                                scrapPModel.ScrapProductID = Convert.ToInt32(strScrapProductID);
                                scrapPModel.ScrapType = (short?)Constant.ScrapType.ProductionRelation;
                                scrapPModel.IsQualityStatistics = (short?)Constant.IsQualityStatistics.Yes;
                                scrapPModel.ProductionDataID = p.ProductionDataID;
                                result = AddScrapProduct(oracleTrConn, scrapPModel, sUserInfo);

                                if (!string.IsNullOrEmpty(result))
                                {
                                    return result;
                                }
                                if (nodeType != (short)Constant.ProcedureNodeType.ClinkerOff)//非出窑过站(S004)情况
                                {
                                    // The responsibility row charges the procedure and user stored
                                    // on the defect (the DefectProcedure and DefectUser fields),
                                    // not the procedure being passed now.
                                    ResponProcedureEntity responProce = new ResponProcedureEntity();
                                    responProce.BarCode = p.Barcode;
                                    responProce.ProductionDataID = ProductionDataID;
                                    responProce.ProductionLineID = defectModel.ProductionLineID;
                                    responProce.ProductionLineCode = defectModel.ProductionLineCode;
                                    responProce.ProductionLineName = defectModel.ProductionLineName;
                                    responProce.ProcedureID = defectModel.DefectProcedureID;
                                    responProce.ProcedureCode = defectModel.DefectProcedureCode;
                                    responProce.ProcedureName = defectModel.DefectProcedureName;
                                    responProce.UserID = defectModel.DefectUserID;
                                    responProce.UserCode = defectModel.DefectUserCode;
                                    responProce.UserName = defectModel.DefectUserName;
                                    responProce.Remarks = defectModel.Remarks;
                                    responProce.ScrapProductID = Convert.ToInt32(strScrapProductID);
                                    result = AddResponProcedure(oracleTrConn, responProce, defectModel, sUserInfo);
                                    if (!string.IsNullOrEmpty(result))
                                    {
                                        return result;
                                    }
                                }
                                InProductionEntity inModel = new InProductionEntity();
                                inModel.BarCode = p.Barcode;
                                inModel.CompleteProcedureID = p.ProcedureID;
                                result = PMModuleLogicDAL.DeleteInProduction(oracleTrConn, inModel, false, sUserInfo);
                                if (!string.IsNullOrEmpty(result))
                                {
                                    return result;
                                }
                            }
                        }

                    }
                }


                #endregion end 1.1.1

                #region 1.2.判断如果没有发生异常，根据工序类型和等级类型进行对应的处理
                // Block 1.2 runs only for items that were not scrapped in block 1.1.1.
                if (!scrapResonFlag)
                {
                    // Clinker-off, deliver-mud-begin, or the top grade of a two-level goods type
                    // keep the item in production and update its row. Any node type or level not
                    // named in these two branches leaves the in-production row as it is.
                    if (nodeType == (short)Constant.ProcedureNodeType.ClinkerOff ||
                        nodeType == (short)Constant.ProcedureNodeType.DeliverMudBegin
                        || p.GoodsLevelTypeID == (int)Constant.GoodsLevelType.DoubleLevelTop)
                    {
                        // The update carries the procedure, flow procedure, defect flag, rework
                        // procedure and resolved goods level, so the in-production row reflects
                        // this pass.
                        InProductionEntity inModel = new InProductionEntity();
                        inModel.ProductionDataID = Convert.ToInt32(strProductionDataID);
                        inModel.BarCode = p.Barcode;
                        inModel.ProcedureID = procedure.ProcedureID;
                        inModel.FlowProcedureID = procedure.ProcedureID;

                        inModel.ProcedureModel = procedure.ProcedureModel;
                        inModel.ModelType = procedure.ModelType;
                        inModel.UserID = p.UserID;
                        inModel.DefectFlag = p.DefectFlag;
                        inModel.ReworkProcedureID = p.ReworkProcedureID;

                        inModel.GoodsLevelTypeID = p.GoodsLevelTypeID;
                        inModel.GoodsLevelID = p.GoodsLevelID;


                        result = PMModuleLogicDAL.UpdateInProduction(oracleTrConn, inModel, sUserInfo);
                        if (!string.IsNullOrEmpty(result))
                        {
                            return result;
                        }
                    }
                    else if (nodeType == (short)Constant.ProcedureNodeType.ProductionQC
                              && (p.GoodsLevelTypeID == (int)Constant.GoodsLevelType.HighGrade)) //成品质检合格产品新增成品
                    {

                        FinishedProductEntity fpEntity = new FinishedProductEntity();
                        fpEntity.BarCode = p.Barcode;
                        result = PMModuleLogicDAL.AddFinishedProduct(oracleTrConn, fpEntity, sUserInfo, unionCentralizedBatchNo);

                        if (!string.IsNullOrEmpty(result))
                        {
                            return result;
                        }
                        InProductionEntity inModel = new InProductionEntity();
                        inModel.BarCode = p.Barcode;
                        result = PMModuleLogicDAL.DeleteInProduction(oracleTrConn, inModel, true, sUserInfo);
                        if (!string.IsNullOrEmpty(result))
                        {
                            return result;
                        }
                    }
                }
                #endregion
            }
            // Reached only when no step returned early, so the value is the result of the last
            // call made for the last barcode.
            return result;
        }
        #endregion

        #region 新增修复工序时插入的责任人

        /// <summary>
        /// 添加修复责任人,修复工序
        /// </summary>
        /// <param name="oracleTrConn"></param>
        /// <param name="responProce"></param>
        /// <param name="productionDefect"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        private static string AddResponProcedure(IDBTransaction oracleTrConn, ResponProcedureEntity responProce, ProductionDefectEntity productionDefect, SUserInfo sUserInfo)
        {
            // Writes one responsibility-procedure row and one responsible-person row for each
            // entry in DefectResponsibles, all linked to the same scrap ID. It returns null on
            // success and the generic save-failure message at the first step that fails.
            OracleParameter[] paraArray = null;
            string sql = null;
            int ret = 0;

            // Without a defect procedure no responsibility-procedure row is written and no
            // sequence value is drawn; ResponProcedureID then keeps whatever the entity already
            // held when the person rows are inserted.
            if (productionDefect.DefectProcedureID != null)
            {
                sql = "select SEQ_PM_ResponProcedure_ID.nextval from dual";
                string respID = oracleTrConn.GetSqlResultToStr(sql, null);
                if (!string.IsNullOrEmpty(respID))
                {
                    // The drawn ID is stored on the entity so that each person row below can refer
                    // to it through :responprocedureid.
                    responProce.ResponProcedureID = int.Parse(respID);
                }
                else
                {
                    return string.Format(Brisalin.LANLEVO.PRD.Basics.BaseResources.Messages.MSG_CMN_W001, "条码", "保存");
                }
                // Account and creating and updating user come from the session; every other column
                // comes from the entity that AddNormalCheck filled from the defect.
                sql = @"insert into tp_pm_responprocedure (ResponProcedureID, scrapproductid, barcode, productiondataid, productionlineid, productionlinecode, productionlinename, procedureid, procedurecode, procedurename, userid, usercode, username, remarks, accountid, createuserid, updateuserid) values ( :ResponProcedureID, :scrapproductid, :barcode, :productiondataid, :productionlineid, :productionlinecode, :productionlinename, :procedureid, :procedurecode, :procedurename, :userid, :usercode, :username, :remarks, :accountid, :createuserid, :updateuserid)";
                paraArray = new OracleParameter[]{
                                                 new OracleParameter(":ResponProcedureID",responProce.ResponProcedureID),
                                                 new OracleParameter(":scrapproductid",responProce.ScrapProductID),
                                                 new OracleParameter(":barcode",responProce.BarCode),
                                                 new OracleParameter(":productiondataid",responProce.ProductionDataID),
                                                 new OracleParameter(":productionlineid",responProce.ProductionLineID),
                                                 new OracleParameter(":productionlinecode",responProce.ProductionLineCode),
                                                 new OracleParameter(":productionlinename",responProce.ProductionLineName),
                                                 new OracleParameter(":procedureid",responProce.ProcedureID),
                                                 new OracleParameter(":procedurecode",responProce.ProcedureCode),
                                                 new OracleParameter(":procedurename",responProce.ProcedureName),
                                                 new OracleParameter(":userid",responProce.UserID),
                                                 new OracleParameter(":usercode",responProce.UserCode),
                                                 new OracleParameter(":username",responProce.UserName),
                                                 new OracleParameter(":remarks",responProce.Remarks),
                                                 new OracleParameter(":accountid",sUserInfo.AccountID),
                                                 new OracleParameter(":createuserid",sUserInfo.UserID),
                                                 new OracleParameter(":updateuserid",sUserInfo.UserID)
                                             };
                ret = oracleTrConn.ExecuteNonQuery(sql, paraArray);
                // An insert that does not affect exactly one row counts as a failure, and the same
                // message is returned as for an empty sequence value.
                if (ret != 1)
                {
                    return string.Format(Brisalin.LANLEVO.PRD.Basics.BaseResources.Messages.MSG_CMN_W001, "条码", "保存");
                }
            }
            // The loop runs whether or not the procedure row was written, so responsible people
            // are recorded even when the defect has no procedure.
            foreach (var r in productionDefect.DefectResponsibles)
            {
                // Every person row is written with the production-responsibility type, whichever
                // responsibility type the scrap row itself received.
                sql = @"insert into tp_pm_scrapresponsible (barcode, scrapproductid, staffid, userid, usercode, ujobsid, sjobsid, staffstatus, accountid, createuserid, updateuserid, responprocedureid, respontype) values (:barcode, :scrapproductid, :staffid, :userid, :usercode, :ujobsid, :sjobsid, :staffstatus, :accountid, :createuserid, :updateuserid, :responprocedureid, :respontype)";
                paraArray = new OracleParameter[] {
                                                new OracleParameter(":scrapproductid",responProce.ScrapProductID),
                                                new OracleParameter(":barcode",responProce.BarCode),
                                                new OracleParameter(":staffid",r.StaffID),
                                                new OracleParameter(":userid",r.UserID),
                                                new OracleParameter(":usercode",r.UserCode),
                                                new OracleParameter(":ujobsid",r.UJobsID),
                                                new OracleParameter(":sjobsid",r.SJobsID),
                                                new OracleParameter(":staffstatus",r.StaffStatus),
                                                new OracleParameter(":accountid",sUserInfo.AccountID),
                                                new OracleParameter(":createuserid",sUserInfo.UserID),
                                                new OracleParameter(":updateuserid",sUserInfo.UserID),
                                                new OracleParameter(":responprocedureid",responProce.ResponProcedureID),
                                                 new OracleParameter(":respontype",Constant.ScrapResponType.ProductionResponsibility.GetHashCode())
                                            };
                // Each person insert is checked separately, and the first one that does not affect
                // exactly one row ends the loop with the save-failure message.
                ret = oracleTrConn.ExecuteNonQuery(sql, paraArray);
                if (ret != 1)
                {
                    return string.Format(Brisalin.LANLEVO.PRD.Basics.BaseResources.Messages.MSG_CMN_W001, "条码", "保存");
                }
            }
            return null;

        }
        #endregion

        #region 废品库重做的时候插入废品信息

        /// <summary>
        /// 废品库重做的时候插入废品信息
        /// </summary>
        /// <param name="oracleTrConn"></param>
        /// <param name="scrapProduct"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        private static string AddScrapProductRejectToReject(IDBTransaction oracleTrConn, ScrapProductEntity scrapProduct, SUserInfo sUserInfo)
        {

            // Builds the scrap row in one insert-select from the trash row for the barcode.
            // Product, grouting and kiln columns come from that row, and audit, date and level
            // columns come from the parameters. The left join on FlowProcedureID fills the
            // procedure ID, code and name, which stay null when no procedure matches.
            string sql =
               "insert into tp_pm_scrapproduct (scrapproductid,barcode, productionlineid, productionlinecode, productionlinename, goodsid, goodscode, goodsname, groutingdailyid, groutingdailydetailid, groutingdate, groutinglineid, groutinglinecode, groutinglinename, gmouldtypeid, groutinglinedetailid, groutingmouldcode, mouldcode, scrapdate, rreason, remarks, auditstatus, auditor, auditdate, accountdate, accountid, createuserid, updateuserid, respontype,GoodsLevelID,GoodsLevelTypeID, auditopinion, GroutingUserID, GroutingUserCode, GroutingNum, IsPublicBody, IsReFire, kilnid, kilncode, kilnname, kilncarid, kilncarcode, kilncarname, kilncarbatchno, kilncarposition, specialRepairflag, logoid,ProductionDataID,  ProcedureID,  ProcedureCode,  ProcedureName,  ScrapType ) " +
                 @"select :scrapproductid,trash.barcode, trash.productionlineid, trash.productionlinecode, trash.productionlinename, trash.goodsid, trash.goodscode, trash.goodsname, trash.groutingdailyid, trash.groutingdailydetailid, trash.groutingdate, trash.groutinglineid, trash.groutinglinecode, trash.groutinglinename, trash.gmouldtypeid, trash.groutinglinedetailid, trash.groutingmouldcode, trash.mouldcode, :scrapdate, :rreason, :remarks, :auditstatus, :auditor, sysdate, :accountdate, trash.accountid, :createuserid, :updateuserid, :respontype,:GoodsLevelID,:GoodsLevelTypeID, :auditopinion, trash.GroutingUserID, trash.GroutingUserCode, trash.GroutingNum, trash.IsPublicBody, trash.IsReFire, trash.kilnid, trash.kilncode, trash.kilnname, trash.kilncarid, trash.kilncarcode, trash.kilncarname, trash.kilncarbatchno, trash.kilncarposition, trash.specialRepairflag, trash.logoid,:ProductionDataID, TP_PC_Procedure.ProcedureID,  TP_PC_Procedure.ProcedureCode,  TP_PC_Procedure.ProcedureName,  :ScrapType  from tp_pm_inproductiontrash trash left join  TP_PC_Procedure on trash.FlowProcedureID=TP_PC_Procedure.ProcedureID where trash.barcode = :barcode";
            OracleParameter[] paraArray = null;
            // All sixteen placeholders in the statement are bound here, each with an explicit
            // Oracle type and input direction, and :barcode selects the trash row to copy.
            paraArray = new[]{
                            new OracleParameter(":scrapproductid",OracleDbType.Int32,scrapProduct.ScrapProductID,ParameterDirection.Input),
                            new OracleParameter(":scrapdate",OracleDbType.Date,scrapProduct.ScrapDate,ParameterDirection.Input),
                            new OracleParameter(":rreason",OracleDbType.Varchar2,scrapProduct.Rreason,ParameterDirection.Input),
                            new OracleParameter(":remarks",OracleDbType.Varchar2,scrapProduct.Remarks,ParameterDirection.Input),
                            new OracleParameter(":auditstatus",OracleDbType.Int32,scrapProduct.AuditStatus,ParameterDirection.Input),
                            new OracleParameter(":auditor",OracleDbType.Int32,scrapProduct.Auditor,ParameterDirection.Input),
                            new OracleParameter(":accountdate",OracleDbType.Date,scrapProduct.AccountDate,ParameterDirection.Input),
                            new OracleParameter(":createuserid",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input),
                            new OracleParameter(":updateuserid",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input),
                            new OracleParameter(":respontype",OracleDbType.Varchar2,scrapProduct.ResponType,ParameterDirection.Input),
                            new OracleParameter(":auditopinion",OracleDbType.Varchar2,scrapProduct.AuditOpinion,ParameterDirection.Input),
                            new OracleParameter(":barcode",OracleDbType.Varchar2,scrapProduct.BarCode,ParameterDirection.Input),
                            new OracleParameter(":GoodsLevelID",OracleDbType.Int32,scrapProduct.GoodsLevelID,ParameterDirection.Input),
                            new OracleParameter(":GoodsLevelTypeID",OracleDbType.Int32,scrapProduct.GoodsLevelTypeID,ParameterDirection.Input),
                              new OracleParameter(":ScrapType",OracleDbType.Int32,scrapProduct.ScrapType,ParameterDirection.Input),
                               new OracleParameter(":ProductionDataID",OracleDbType.Int32,scrapProduct.ProductionDataID,ParameterDirection.Input),
                            };

            // Runs the insert-select on the caller's transaction; the audit date is written as
            // sysdate, not taken from the entity.
            int result = oracleTrConn.ExecuteNonQuery(sql, paraArray);
            return null;
        }
        #endregion



    }

}
