/*
 * Records a barcode check at a production procedure inside one Oracle transaction. AddCheckBarcode
 * opens the transaction, loads the procedure by ID and, by its ModelType, hands the whole batch of
 * production records to a normal, finish or into-kiln check routine, committing only when that
 * routine returns an empty result. The into-kiln path, AddIntoKilnCheck, can restore a barcode
 * from the trash table, validates each barcode with a stored procedure through CheckBarcode, and
 * writes production data, defects and any scrap and repair records. It then either deletes the
 * in-production row for a scrapped piece or rewrites it through UpdateInProduction. Every helper
 * works on the caller's transaction object and reports failure by returning a message string, with
 * null or empty meaning success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Oracle.DataAccess.Client;
using System.Transactions;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using Brisalin.LANLEVO.PRD.Basics.Library;
using Brisalin.LANLEVO.PRD.Service.CommonModuleLogic;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogicDAL
    {
        /// <summary>
        /// 修改入窑资源表
        /// </summary>
        /// <param name="oracleTrConn"></param>
        /// <param name="inProduction"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        private static string UpdateInProduction(IDBTransaction oracleTrConn, InProductionEntity inProduction, SUserInfo sUserInfo)
        {
            // Parameters and SQL fragments are built in step: every optional column appended below
            // adds its own named parameter, so the parameter list always matches the placeholders
            // in the statement.
            var parms = new List<OracleParameter>();
            parms.Add(new OracleParameter(":procedureModel", inProduction.ProcedureModel));
            parms.Add(new OracleParameter(":modelType", inProduction.ModelType));
            parms.Add(new OracleParameter(":defectFlag", inProduction.DefectFlag));
            parms.Add(new OracleParameter(":reworkProcedureID", inProduction.ReworkProcedureID));
            parms.Add(new OracleParameter(":flowprocedureid", inProduction.FlowProcedureID));
            parms.Add(new OracleParameter(":procedureID", inProduction.ProcedureID));
            parms.Add(new OracleParameter(":productionDataID", inProduction.ProductionDataID));

            // Each SET fragment ends with a comma. This is valid only because the fixed
            // UserID/UpdateUserID clause is always appended last, so no fragment is ever the final
            // item before WHERE.
            var strSql = " update TP_PM_InProduction set " +
                             " ProcedureModel      = :procedureModel," +
                             " ModelType           = :modelType," +
                             " DefectFlag          = :defectFlag," +
                             " flowprocedureid     = :flowprocedureid," +
                             " flowproceduretime   = sysdate," +
                             " procedureID         = :procedureID," +
                             " procedureTime       = sysdate," +
                             " productionDataID    = :productionDataID," +
                             " isreworkflag        = '0'," +
                             " ReworkProcedureID   = :reworkProcedureID,";

            // The nullable fields below are written only when they carry a value. A null leaves
            // the stored column unchanged instead of clearing it. In AddIntoKilnCheck, IsReFire
            // and LogoID are never set on the entity, so those columns are left as they are.
            if (inProduction.IsPublicBody != null)
            {
                strSql += " IsPublicBody = :isPublicBody,";
                parms.Add(new OracleParameter(":isPublicBody", inProduction.IsPublicBody));
            }

            if (inProduction.IsReFire != null)
            {
                strSql += " IsReFire = :isReFire,";
                parms.Add(new OracleParameter(":isReFire", inProduction.IsReFire));
            }
            if (inProduction.GoodsLevelID != null)
            {
                strSql += " GoodsLevelID = :GoodsLevelID,";
                parms.Add(new OracleParameter(":GoodsLevelID", inProduction.GoodsLevelID));
            }

            if (inProduction.GoodsLevelTypeID != null)
            {
                strSql += " GoodsLevelTypeID = :GoodsLevelTypeID,";
                parms.Add(new OracleParameter(":GoodsLevelTypeID", inProduction.GoodsLevelTypeID));
            }


            // Kiln and kiln car columns are written only for model types 1, 2, 3, 4 and 6. When
            // AddIntoKilnCheck is reached from AddCheckBarcode, ModelType is -2, so the kiln
            // columns are not touched on that path.
            if ( inProduction.ModelType == 1
                ||inProduction.ModelType == 2
                ||inProduction.ModelType == 3
                ||inProduction.ModelType == 4
                ||inProduction.ModelType == 6)
            {
                strSql += (" KilnID = :KilnID,");
                parms.Add(new OracleParameter(":KilnID", inProduction.KilnID));
                strSql += (" KilnCode = :KilnCode,");
                parms.Add(new OracleParameter(":KilnCode", inProduction.KilnCode));
                strSql += (" KilnName = :KilnName,");
                parms.Add(new OracleParameter(":KilnName", inProduction.KilnName));
                strSql += (" KilnCarID = :KilnCarID,");
                parms.Add(new OracleParameter(":KilnCarID", inProduction.KilnCarID));
                strSql += (" KilnCarCode = :KilnCarCode,");
                parms.Add(new OracleParameter(":KilnCarCode", inProduction.KilnCarCode));
                strSql += (" KilnCarName = :KilnCarName,");
                parms.Add(new OracleParameter(":KilnCarName", inProduction.KilnCarName));
                strSql += (" KilnCarBatchNo = :KilnCarBatchNo,");
                parms.Add(new OracleParameter(":KilnCarBatchNo", inProduction.KilnCarBatchNo));
                strSql += (" KilnCarPosition = :KilnCarPosition,");
                parms.Add(new OracleParameter(":KilnCarPosition", inProduction.KilnCarPosition));
            }

            if (inProduction.LogoID != null)
            {
                strSql += " LogoID = :LogoID,";
                parms.Add(new OracleParameter(":LogoID", inProduction.LogoID));
            }

            strSql += " UserID = :userID, UpdateUserID = :updateUserID where Barcode = :barCode";

            parms.Add(new OracleParameter(":userID", inProduction.UserID));
            parms.Add(new OracleParameter(":updateUserID", sUserInfo.UserID));
            parms.Add(new OracleParameter(":barCode", inProduction.BarCode));

            // Turns both null and empty-string values into DBNull: null + "" gives "", so both
            // cases match. For example, a KilnCarPosition of "" is stored as NULL rather than an
            // empty string.
            foreach (OracleParameter parm in parms)
            {
                if (parm.Value + "" == "")
                {
                    parm.Value = DBNull.Value;
                }
            }

            // Barcode is expected to identify exactly one in-production row.
            int result = oracleTrConn.ExecuteNonQuery(strSql, parms.ToArray());

            // Any count other than one is reported as a save failure. Zero rows (barcode not in
            // TP_PM_InProduction, for example after DeleteInProduction) and several rows both
            // return the message. The update still stays in the shared transaction.
            if (result != 1)
            {
                return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
            }

            return null;
        }


        /// <summary>
        /// 检查条码
        /// </summary>
        /// <param name="oracleTrConn"></param>
        /// <param name="barcode"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        private static string CheckBarcode(IDBTransaction oracleTrConn, int procedureID, string barcode, out int goodsID, out string goodsCode, out string goodsName, out string groutingUserCode, SUserInfo sUserInfo)
        {
            try
            {
                // Output values are read back by position, so this array's order must not change:
                // index 2 is the error text, 3 the goods ID, 4 and 5 the goods code and name, and
                // 6 the grouting user code.
                OracleParameter[] parms = new OracleParameter[]
                { 
                new OracleParameter("in_procedureid", OracleDbType.Int32, procedureID, ParameterDirection.Input),
                new OracleParameter("in_barcode", OracleDbType.NVarchar2, barcode, ParameterDirection.Input),
                new OracleParameter("out_errMsg", OracleDbType.NVarchar2, 2000, "", ParameterDirection.Output),
                new OracleParameter("out_goodsID", OracleDbType.Int32, ParameterDirection.Output),
                new OracleParameter("out_goodsCode", OracleDbType.NVarchar2, 50, "", ParameterDirection.Output),
                new OracleParameter("out_goodsName", OracleDbType.NVarchar2, 50, "", ParameterDirection.Output),
                new OracleParameter("out_groutingUserCode", OracleDbType.Varchar2, 50, null, ParameterDirection.Output),
                new OracleParameter("out_errMsg_Status", OracleDbType.NVarchar2, 50, "", ParameterDirection.Output)
                };

                // The stored procedure does the validation. This method only maps its outputs, and
                // a non-null error text from it is returned as the result.
                oracleTrConn.ExecStoredProcedure("PRO_PM_CheckBarcode", parms);

                // An output with no value shows up here as the text "null" when concatenated, so
                // that text is treated as missing. A missing goods ID becomes 0 rather than
                // failing in Convert.ToInt32.
                if (!"null".Equals(parms[3].Value + ""))
                {
                    goodsID = Convert.ToInt32(parms[3].Value + "");
                }
                else
                {
                    goodsID = 0;
                }
                // Goods code and name are passed on as text even when empty or "null". Only the ID
                // and grouting user code get the null handling.
                goodsCode = parms[4].Value + "";
                goodsName = parms[5].Value + "";
                if (!"null".Equals(parms[6].Value + ""))
                {
                    groutingUserCode = parms[6].Value + "";
                }
                else
                {
                    groutingUserCode = null;
                }

                // A "null" error output means the barcode passed the check, and null is returned
                // as success.
                if ("null".Equals(parms[2].Value + ""))
                {
                    return null;
                }
                else
                {

                    // Escaped "\n\r" sequences in the message are turned into real line-break
                    // characters so the text shows on separate lines. For example, "A\n\rB" as
                    // literal backslashes becomes two lines.
                    return parms[2].Value.ToString().Replace("\\n\\r", "\n\r");
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 依据工序ID获得工序信息
        /// </summary>
        /// <param name="procedureID"></param>
        /// <param name="oracleTrConn"></param>
        /// <returns></returns>
        private static ProcedureEntity GetProcedurByID(IDBTransaction oracleTrConn, int procedureID)
        {
            // Reads one procedure row through a ref cursor and maps it onto ProcedureEntity by
            // column name. Only the first row is used.
            ProcedureEntity resultStru = new ProcedureEntity();
            string strProcedureName = "pro_pm_searchProcedurbyID";
            try
            {
                IDataParameter[] parms =
                                        new OracleParameter[]		
					            {  
                     	            new OracleParameter("in_procedureID",    OracleDbType.Int32,          procedureID, ParameterDirection.Input),
						            new OracleParameter("out_result",        OracleDbType.RefCursor,      ParameterDirection.Output)
					            };



                DataSet result = oracleTrConn.ExecStoredProcedure(strProcedureName, parms);
                // Returns null when the cursor yields no rows, so callers must handle a missing
                // procedure ID.
                if (result != null && result.Tables.Count > 0 && result.Tables[0].Rows.Count > 0)
                {
                    DataRow dr = result.Tables[0].Rows[0];

                    resultStru = DataConvert.DataRowConvertToObject<ProcedureEntity>(dr);

                    return resultStru;
                }

                return null;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// 添加条码检查
        /// </summary>
        /// <param name="procedureID"></param>
        /// <param name="barcode"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static string AddCheckBarcode(int procedureID,ProductionDataEntity[] productionDataEntitys, SUserInfo sUserInfo)
        {
            // Stays "" when ModelType matches none of the three branches. In that case the
            // transaction is committed with nothing written by this method.
            string result = "";

            //开事务
            IDBTransaction oracleTrConn = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);

            try
            {
                // All helper calls below share this one connection and transaction, so their
                // writes commit or roll back together.
                oracleTrConn.Connect();

                // The procedure's ModelType chooses the check routine: 0 is a normal check, -1 a
                // finish check and -2 an into-kiln check. The whole array goes to the chosen
                // routine in one call.
                ProcedureEntity resultStru = GetProcedurByID(oracleTrConn, procedureID);

                if (resultStru.ModelType == 0)
                {
                    //正常检
                    result = AddNormalCheck(oracleTrConn, resultStru, productionDataEntitys, sUserInfo);
                }
                else if (resultStru.ModelType == -1)
                {
                    //出窑检 检查
                    result = AddFinishCheckPDA(oracleTrConn, resultStru, productionDataEntitys, sUserInfo);
                }
                else if (resultStru.ModelType == -2)
                {
                    
                    //入窑检
                    result = AddIntoKilnCheck(oracleTrConn, resultStru, productionDataEntitys, sUserInfo);
                }

                // A non-empty message skips the commit. Writes already made for earlier items in
                // the array are then left uncommitted, and the finally block disconnects.
                if (string.IsNullOrEmpty(result))
                {
                    oracleTrConn.Commit();
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including the one thrown for an empty barcode, roll back all work
                // for the batch before being rethrown.
                oracleTrConn.Rollback();
                throw ex;
            }
            finally
            {
                // Disconnect runs only if the connection is still open. This covers both a failed
                // Connect and a normal finish.
                if (oracleTrConn.ConnState == ConnectionState.Open)
                {
                    oracleTrConn.Disconnect();
                }
            }

            return result;
        }

        /// <summary>
        /// 变电工序添加检查
        /// </summary>
        /// <param name="oracleTrConn"></param>
        /// <param name="barcode"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        private static string AddIntoKilnCheck(IDBTransaction oracleTrConn, ProcedureEntity procedure, ProductionDataEntity[] productionDataEntitys, SUserInfo sUserInfo)
        {
            // Holds the last helper message. The loop returns as soon as one is non-empty, so
            // later items in the array are not processed.
            string result = "";

            // One account date and one centralized batch number are computed once and shared by
            // every item in this call. All records written for the batch therefore carry the same
            // batch GUID.
            DateTime accountDate = CommonModuleLogic.CommonModuleLogic.GetAccountDate(oracleTrConn, sUserInfo);

            string strCentralizedBatchNo = Guid.NewGuid().ToString();

            // Active goods levels for the user's account are loaded once. They are looked up in
            // memory per item by GoodsLevelTypeID.
            string sqlGoodsLevel = "select GoodsLevelID,GoodsLevelTypeID from TP_MST_GoodsLevel where AccountID=:accountID and ValueFlag=1";
            DataTable goodsLeveDT = oracleTrConn.GetSqlResultToDt(sqlGoodsLevel,
                                                         new OracleParameter(":accountID", sUserInfo.AccountID));
           
            foreach (ProductionDataEntity productionData in productionDataEntitys)
            {
                if (string.IsNullOrEmpty(productionData.Barcode))
                {
                    throw new Exception("传入的条码号为空");
                }

                // A non-zero incoming ProductionDataID marks a barcode coming back into this
                // check. Its kiln-car storage entry is removed, its scrap records are set invalid,
                // and its row is moved from TP_PM_InProductionTrash back into TP_PM_InProduction
                // before it is checked again.
                if (productionData.ProductionDataID != 0)
                {
                    //添加前删除窑车存储表里
                    result = DeleteSubstandardToSubstandardByID(oracleTrConn, productionData.ProductionDataID, productionData.Barcode, sUserInfo);
                    if (!string.IsNullOrEmpty(result))
                    {
                        return result;
                    }

                    //将tp_pm_scrapproduct里的数据置为无效
                    string strScrap = @"update tp_pm_scrapproduct set ValueFlag=0
                                   where tp_pm_scrapproduct.barcode=:barcode";
                    // Sets every scrap record for the barcode to ValueFlag 0, not just the latest
                    // one.
                    oracleTrConn.ExecuteNonQuery(strScrap,
                                                new OracleParameter(":barcode", OracleDbType.NVarchar2, productionData.Barcode, ParameterDirection.Input));

                    // The trash row is copied field by field. UpdateUserID comes from the current
                    // user and ProcedureTime from sysdate, while all other columns keep their
                    // trashed values.
                    string sql = @"insert into TP_PM_InProduction(BARCODE, PRODUCTIONLINEID, PRODUCTIONLINECODE, PRODUCTIONLINENAME, 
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

                    oracleTrConn.ExecuteNonQuery(sql,
                                                 new OracleParameter(":UpdateUserID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                                                new OracleParameter(":barcode", OracleDbType.NVarchar2, productionData.Barcode, ParameterDirection.Input));

                    // The trash row is deleted only after the copy, so the barcode exists in only
                    // one of the two tables afterwards.
                    string strDeleteInProductionTrash = @"delete from TP_PM_InProductionTrash where barcode=:barcode ";

                    oracleTrConn.ExecuteNonQuery(strDeleteInProductionTrash,
                                                       new OracleParameter(":barcode", OracleDbType.NVarchar2, productionData.Barcode, ParameterDirection.Input));

                }

                //检查条码
                int goodsID = 0;
                string goodsCode = string.Empty;
                string goodsName = string.Empty;
                string groutingUserCode = string.Empty;
                // Fills goods ID, code and name from the stored-procedure check. These values are
                // copied onto the production data further down.
                result = CheckBarcode(oracleTrConn, procedure.ProcedureID, productionData.Barcode, out goodsID, out goodsCode, out goodsName, out groutingUserCode, sUserInfo);
                if (!string.IsNullOrEmpty(result))
                {
                    // A failed check stops processing only for new entries (ProductionDataID 0). A
                    // barcode just restored from trash carries on, and its check message is
                    // overwritten by the next helper result.
                    if (productionData.ProductionDataID == 0)
                        return result;
                }



                // Picks the goods level by level type from the preloaded table and takes the first
                // match. For example, GoodsLevelTypeID 5 builds the filter "GoodsLevelTypeID=5",
                // and that row's GoodsLevelID goes onto the item.
                DataRow[] drs = goodsLeveDT.Select("GoodsLevelTypeID=" + productionData.GoodsLevelTypeID);
                productionData.GoodsLevelID = Convert.ToInt32(drs[0]["GoodsLevelID"]);

                //获得序列作为生产资源数据ID
                string sql1 = "select SEQ_PM_ProductionData_ID.nextval from dual";
                // The new sequence value becomes the ID shared by this item's production data,
                // defects, repair record and in-production update. An empty result returns a save
                // failure.
                string strProductionDataID = oracleTrConn.GetSqlResultToStr(sql1, null);
                int smSeq = 0;
                if (!string.IsNullOrEmpty(strProductionDataID))
                {
                    smSeq = int.Parse(strProductionDataID);
                }
                else
                {
                    return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
                }

                #region 添加档期计划及明细明细
                int? classesSettingID = null;
                // May set classesSettingID through ref. It is copied onto the item so the
                // production data records the class setting.
                result = AddProducer(oracleTrConn, accountDate, smSeq, productionData.UserID, productionData.UserName, sUserInfo, ref classesSettingID);
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }

                productionData.ClassesSettingID = classesSettingID;
                #endregion

                #region 设置值对象
                // Replaces any incoming ID with the new sequence value. From here on the item
                // refers to the new production data record, not the restored one.
                productionData.ProductionDataID = Convert.ToInt32(strProductionDataID);
                productionData.CentralizedBatchNo = strCentralizedBatchNo;
                productionData.ProductionLineID = procedure.ProductionLineID;
                productionData.ProductionLineCode = procedure.ProductionlineCode;
                productionData.ProductionLineName = procedure.ProductionlineName;
                productionData.ProcedureID = procedure.ProcedureID;
                productionData.ProcedureCode = procedure.ProcedureCode;
                productionData.ProcedureName = procedure.ProcedureName;
                productionData.ProcedureModel = procedure.ProcedureModel;
                productionData.ModelType = procedure.ModelType;
                productionData.NodeType = procedure.NodeType;
                // Public-body status is read per barcode from the database, not taken from the
                // incoming item.
                productionData.IsPublicBody = IsPubilcByBarCode(oracleTrConn, productionData.Barcode);
                productionData.IsReFire = 0;//是否复烧
                productionData.GoodsGrade = 1;//等级
                productionData.OrganizationID = procedure.OrganizationID;
                productionData.GoodsID = goodsID;
                productionData.GoodsCode = goodsCode;
                productionData.GoodsName = goodsName;
                productionData.GoodsLevelID = productionData.GoodsLevelID;
                productionData.GoodsLevelTypeID = productionData.GoodsLevelTypeID;
                string rowID = "0";

                #endregion

                // Writes the production data record for this item. It must come before the defect
                // records, which refer to the same smSeq.
                result = AddProductionDataWaster(oracleTrConn, accountDate, productionData, sUserInfo, out rowID);
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }

                #region 添加残品与返修

                bool isScrap = false;

                // Every defect is saved, but only the first defect whose ScrapResponFlag is "1"
                // creates the scrap, repair and deletion records below. The isScrap flag blocks
                // repeats for later defects.
                if (productionData.ProductionDefects != null)
                {
                    foreach (ProductionDefectEntity productionDefect in productionData.ProductionDefects)
                    {

                        productionDefect.ProductionDataID = smSeq;
                        productionDefect.BarCode = productionData.Barcode;
                        productionDefect.ProductionLineID = procedure.ProductionLineID;
                        productionDefect.ProductionLineCode = procedure.ProductionlineCode;
                        productionDefect.ProductionLineName = procedure.ProductionlineName;
                        productionDefect.ProcedureID = procedure.ProcedureID;
                        productionDefect.ProcedureCode = procedure.ProcedureCode;
                        productionDefect.ProcedureName = procedure.ProcedureName;
                        productionDefect.UserID = productionData.UserID;
                        productionDefect.UserCode = productionData.UserCode;
                        productionDefect.UserName = productionData.UserName;
                        productionDefect.GoodsID = productionData.GoodsID;
                        productionDefect.GoodsCode = productionData.GoodsCode;
                        productionDefect.GoodsName = productionData.GoodsName;
                        productionData.Remarks = productionData.Remarks;
                        // An empty flag defaults to "0", which means not scrapped.
                        productionDefect.ScrapResponFlag = string.IsNullOrEmpty(productionDefect.ScrapResponFlag) ? "0" : productionDefect.ScrapResponFlag;

                        result = AddDefect(oracleTrConn, productionDefect, sUserInfo);
                        if (!string.IsNullOrEmpty(result))
                        {
                            return result;
                        }

                        if (!isScrap && productionDefect.ScrapResponFlag == "1")
                        {
                            isScrap = true;

                            //添加废品信息
                            ScrapProductEntity addScrapProductStru = new ScrapProductEntity();
                            addScrapProductStru.BarCode = productionData.Barcode;
                            addScrapProductStru.ScrapType = (int)Constant.ScrapType.NotInEntry;

                            //判断是否是初检
                            if (procedure.NodeType == (int)Constant.ProcedureNodeType.ProcedureChuJian)
                            {

                                addScrapProductStru.ResponType = (int)Constant.ScrapResponType.Entry; //工序类型为初检时报废类型为入窑前残品
                            }
                            else
                            {
                                addScrapProductStru.ResponType = (int)Constant.ScrapResponType.InEntry;
                            }
                            addScrapProductStru.ScrapDate = accountDate;
                            addScrapProductStru.Rreason = Constant.SCRAPTYPE_WASTE;
                            addScrapProductStru.Remarks = productionDefect.Remarks;//备注
                            addScrapProductStru.AuditStatus = (int)Constant.AuditStatus.Pass;//审核状态
                            addScrapProductStru.Auditor = sUserInfo.UserID;
                            addScrapProductStru.AuditlDate = accountDate;
                            addScrapProductStru.AccountDate = accountDate;//账期日期
                            addScrapProductStru.GoodsLevelID = productionData.GoodsLevelID;//废品等级，当前分类为检验废
                            addScrapProductStru.GoodsLevelTypeID = productionData.GoodsLevelTypeID;//废品等级分类
                            addScrapProductStru.IsPublicBody = productionData.IsPublicBody;

                            string sql2 = "select SEQ_PM_ScrapProduct_ID.nextval from dual";
                            // The scrap ID is taken from its own sequence. The repair record below
                            // reuses it so both refer to the same scrap entry.
                            string strSeqScrapProductID = oracleTrConn.GetSqlResultToStr(sql2, null);

                            addScrapProductStru.ScrapProductID = Convert.ToInt32(strSeqScrapProductID);
                            addScrapProductStru.ScrapType = 1;//残报
                            result = AddScrapProduct(oracleTrConn, addScrapProductStru, sUserInfo);
                            if (!string.IsNullOrEmpty(result))
                            {
                                return result;
                            }

                            #region 添加返修单


                            // If the barcode is at the start of its flow, the procedure is treated
                            // as node type 1 for this barcode only.
                            var nodeType = procedure.NodeType;
                            if (IsNodeBegin(oracleTrConn, productionData.Barcode) == 1) nodeType = 1;
                            // A repair record is written only when the effective node is not
                            // ChuJian. Responsibility goes to the defect's procedure and user, not
                            // to the current procedure and operator.
                            if (nodeType != (int)Constant.ProcedureNodeType.ProcedureChuJian)
                            {
                                ResponProcedureEntity responStru = new ResponProcedureEntity();
                                responStru.BarCode = productionData.Barcode;
                                responStru.ProductionDataID = smSeq;
                                responStru.ProductionLineID = productionDefect.ProductionLineID;
                                responStru.ProductionLineCode = productionDefect.ProductionLineCode;
                                responStru.ProductionLineName = productionDefect.ProductionLineName;
                                responStru.ProcedureID = productionDefect.DefectProcedureID;
                                responStru.ProcedureCode = productionDefect.DefectProcedureCode;
                                responStru.ProcedureName = productionDefect.DefectProcedureName;
                                responStru.UserID = productionDefect.DefectUserID;
                                responStru.UserCode = productionDefect.DefectUserCode;
                                responStru.UserName = productionDefect.DefectUserName;
                                responStru.Remarks = productionDefect.Remarks;//备注
                                responStru.ScrapProductID = Convert.ToInt32(strSeqScrapProductID);
                                result = AddResponProcedure(oracleTrConn, responStru, productionDefect, sUserInfo);
                                if (!string.IsNullOrEmpty(result))
                                {
                                    return result;
                                }

                            }
                            #endregion

                            #region 删除入窑资源

                            // A scrapped barcode's in-production row is removed, with the current
                            // procedure recorded as the completing procedure.
                            var InProductionStru = new InProductionEntity();
                            InProductionStru.BarCode = productionData.Barcode;
                            InProductionStru.CompleteProcedureID = productionData.ProcedureID;

                            result = DeleteInProduction(oracleTrConn, InProductionStru, false, sUserInfo);
                            if (!string.IsNullOrEmpty(result))
                            {
                                return result;
                            }

                            #endregion
                        }
                    }
                }
                #endregion

                #region 窑车良品调入时，删除窑车组成



                // For goods moved to normal (TransfToNormal), the barcode's kiln car composition
                // is cleared. This runs whether or not the item was scrapped above.
                if (productionData.DefectFlag == (int)Constant.GoodsLevelType.TransfToNormal)
                {
                    result = DeleteKilnCarGoods(oracleTrConn, productionData.Barcode);
                    if (!string.IsNullOrEmpty(result))
                    {
                        return result;
                    }
                }
                #endregion

                #region 更新入窑资源
                // Skipped for scrapped items because their in-production row was just deleted.
                // Updating it would match zero rows and return a save failure.
                if (!isScrap)
                {
                    InProductionEntity inProduction = new InProductionEntity();
                    inProduction.BarCode = productionData.Barcode;
                    inProduction.FlowProcedureID = procedure.ProcedureID;
                    inProduction.ProcedureID = procedure.ProcedureID;
                    inProduction.ProductionDataID = smSeq;
                    inProduction.ProcedureModel = procedure.ProcedureModel;
                    // The into-kiln ModelType (-2) is passed through, so UpdateInProduction writes
                    // no kiln columns for this item.
                    inProduction.ModelType = procedure.ModelType;
                    inProduction.UserID = productionData.UserID;
                    inProduction.DefectFlag = productionData.DefectFlag;
                    inProduction.ReworkProcedureID = productionData.ReworkProcedureID;
                    inProduction.GoodsLevelID = productionData.GoodsLevelID;
                    inProduction.GoodsLevelTypeID = productionData.GoodsLevelTypeID;
                    inProduction.IsPublicBody = productionData.IsPublicBody;

                    result = UpdateInProduction(oracleTrConn, inProduction, sUserInfo);
                    if (!string.IsNullOrEmpty(result))
                    {
                        return result;
                    }


                }
                #endregion
            }

            // After a full loop this is the last helper's message, normally null. For an empty
            // array it is the initial "".
            return result;
        }

        #region 删除窑车组成

        private static string DeleteKilnCarGoods(IDBTransaction oracleTrConn, string barcode)
        {
            // Removes every kiln car entry for the barcode.
            var sql = "delete TP_PM_KilnCarGoods where BarCode = :barcode";

            // The affected row count is not checked, so a barcode with no kiln car entries still
            // succeeds and null is always returned.
            int result = oracleTrConn.ExecuteNonQuery(sql, new OracleParameter(":barcode", barcode));

            return null;
        }

        #endregion
    }
}
