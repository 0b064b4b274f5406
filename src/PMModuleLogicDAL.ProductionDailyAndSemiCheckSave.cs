/*
 * Records one production-data entry for a barcode, and saves semi-finished check entries, using
 * Oracle transactions. AddProductionDataWaster runs inside a transaction the caller supplies. It
 * may turn a start node into a refire node, reads the barcode's grouting detail row, copies kiln
 * data for non-dry models, and inserts one row into tp_pm_productiondataIn, returning a warning
 * text or null. AddSemiCheck opens its own transaction and passes the first entity to one of three
 * helpers chosen by category. It commits only when that helper returns an empty result, and always
 * disconnects an open connection at the end.
 */
using System;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Oracle.DataAccess.Client;
using System.Data;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using Brisalin.LANLEVO.PRD.Service.CommonModuleLogic;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using System.Drawing.Printing;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogicDAL
    {
        #region 生产数据日报保存save//tp_pm_productiondataIn(修改Accountdate保存）
        /// <summary>
        /// 生产数据日报Save
        /// </summary>
        /// <param name="oracleTrConn">事务</param>
        /// <param name="accountDate">日结帐日期</param>
        /// <param name="productionData">生产数据实体类</param>
        /// <param name="sUserInfo">登陆用户实体类</param>
        /// <param name="OutSpecialRepairflag">特殊修补标识</param>
        /// <returns>相关信息</returns>
        private static string AddProductionDataWaster(IDBTransaction oracleTrConn, DateTime accountDate, ProductionDataEntity productionData, SUserInfo sUserInfo, out string OutSpecialRepairflag)
        {
            // The query text is chosen below from the node type, which may itself be changed just
            // before.
            string strSQL = "";
            // Stays empty when no grouting row exists for the barcode; whatever it holds at the
            // end is handed back through OutSpecialRepairflag.
            string SpecialRepairflag = "";
            if (productionData.NodeType == (int)NodeTypeEnum.StartNode)
            {
                // IsNodeBegin runs inside the same transaction, so it sees any rows already
                // written by this transaction.
                int ISsatus = IsNodeBegin(oracleTrConn, productionData.Barcode);
                if (ISsatus == 0)
                {
                    // A return of 0 changes the entity's NodeType to RefireNode; this picks the
                    // second query below and is also the nodetype value that gets inserted.
                    productionData.NodeType = (int)NodeTypeEnum.RefireNode;
                }
            }
            if (productionData.NodeType == (int)NodeTypeEnum.StartNode)
            {
                // Reads GMouldTypeID and CanManyTimes through subqueries on TP_PM_GroutingDaily,
                // joined by GroutingDailyID, instead of reading them from the detail row.
                strSQL = @"select TP_PM_GroutingDailyDetail.GroutingDate,
                                                    TP_PM_GroutingDailyDetail.UserID as GroutingUserID,
                                                   TP_PM_GroutingDailyDetail.UserCode as GroutingUserCode,
                                                   TP_PM_GroutingDailyDetail.GroutingCount as GroutingNum,
                                                   TP_PM_GroutingDailyDetail.GroutingMouldCode,
                                                   TP_PM_GroutingDailyDetail.MouldCode,
                                                    TP_PM_GroutingDailyDetail.GroutingDailyID,
                                                    TP_PM_GroutingDailyDetail.GroutingDailyDetailID,
                                                    TP_PM_GroutingDailyDetail.GroutingLineID,
                                                   TP_PM_GroutingDailyDetail.GroutingLineCode,
                                                   TP_PM_GroutingDailyDetail.GroutingLineName,
                                                   TP_PM_GroutingDailyDetail.GroutingLineDetailID,
                                                   TP_PM_GroutingDailyDetail.SpecialRepairflag,
                                                   TP_PM_GroutingDailyDetail.logoid,
                                                    (select GMouldTypeID
                                                                    from TP_PM_GroutingDaily
                                                                 where TP_PM_GroutingDaily.GroutingDailyID =
                                                                   TP_PM_GroutingDailyDetail.GroutingDailyID) as GMouldTypeID, 
                                                                    (select CanManyTimes
                                                                             from TP_PM_GroutingDaily
                                                                            where TP_PM_GroutingDaily.GroutingDailyID =
                                                                                  TP_PM_GroutingDailyDetail.GroutingDailyID) as CanManyTimes,
                                                    0 as IsReFire
                                            from TP_PM_GroutingDailyDetail
                                            where TP_PM_GroutingDailyDetail.barcode=:barcode";
            }
            else
            {
                // Reads GMouldTypeID and CanManyTimes straight from TP_PM_GroutingDailyDetail; it
                // uses the same column aliases as the start-node query, so the row reading below
                // serves both.
                strSQL = @"select 
                            GroutingDate,
                                                                   userid as GroutingUserID,
                                                                   usercode as  GroutingUserCode,
                                                                    Groutingcount as  GroutingNum,
                                                                    GroutingMouldCode,
                                                                    MouldCode,
                                                                    GroutingDailyID,
                                                                    GroutingDailyDetailID,
                                                                    GroutingLineID,
                                                                    GroutingLineCode,
                                                                    GroutingLineName,
                                                                    GMouldTypeID,
                                                                    CanManyTimes,
                                                                   GroutingLineDetailID,
                                                                    SpecialRepairflag,
                                                                   0 as  IsReFire,
                                                                    logoid
                             from TP_PM_GroutingDailyDetail where barcode=:barcode
                            ";
            }
            //查询产品成型记录
            OracleParameter[] moldServCheckPm = new OracleParameter[]
            {
                    new OracleParameter(":barcode", productionData.Barcode)
             };
            // The query runs on the caller's transaction and is filtered by the :barcode
            // parameter.
            DataSet GroutingDailyDetail = oracleTrConn.GetSqlResultToDs(strSQL, moldServCheckPm);
            // These defaults go into the insert when no grouting row is found; GroutingDate stays
            // at the default DateTime value, the numbers at 0 and the strings empty.
            DateTime GroutingDate = new DateTime();
            int GroutingUserID = 0;
            int GroutingNum = 0;
            int GroutingDailyID = 0;
            int GroutingDailyDetailID = 0;
            int GroutingLineID = 0;
            int GMouldTypeID = 0;
            int CanManyTimes = 0;
            int GroutingLineDetailID = 0;
            int SpecialRepair = 0;
            string GroutingUserCode = "";
            string GroutingMouldCode = "";
            string MouldCode = "";
            string GroutingLineCode = "";
            string GroutingLineName = "";
            int isReFire = 0;
            // Nullable, so a missing logo ends up as a database NULL instead of 0.
            int? logoID = null;
            // Only the first returned row is read, and any further rows for the same barcode are
            // ignored.
            if (GroutingDailyDetail != null && GroutingDailyDetail.Tables[0].Rows.Count > 0)
            {
                //都是必须的参数不强转
                GroutingDate = Convert.ToDateTime(GroutingDailyDetail.Tables[0].Rows[0]["GroutingDate"]);
                // Convert.ToInt32 throws on DBNull, so a NULL in any of these required columns
                // raises an exception. In AddProductionDataWaster that exception reaches the
                // caller, who owns the transaction.
                GroutingUserID = Convert.ToInt32(GroutingDailyDetail.Tables[0].Rows[0]["GroutingUserID"]);
                GroutingUserCode = GroutingDailyDetail.Tables[0].Rows[0]["GroutingUserCode"].ToString();
                GroutingNum = Convert.ToInt32(GroutingDailyDetail.Tables[0].Rows[0]["GroutingNum"]);
                GroutingMouldCode = GroutingDailyDetail.Tables[0].Rows[0]["GroutingMouldCode"].ToString();
                MouldCode = GroutingDailyDetail.Tables[0].Rows[0]["MouldCode"].ToString();
                GroutingDailyID = Convert.ToInt32(GroutingDailyDetail.Tables[0].Rows[0]["GroutingDailyID"]);
                GroutingDailyDetailID = Convert.ToInt32(GroutingDailyDetail.Tables[0].Rows[0]["GroutingDailyDetailID"]);
                GroutingLineID = Convert.ToInt32(GroutingDailyDetail.Tables[0].Rows[0]["GroutingLineID"]);
                GroutingLineCode = GroutingDailyDetail.Tables[0].Rows[0]["GroutingLineCode"].ToString();
                GroutingLineName = GroutingDailyDetail.Tables[0].Rows[0]["GroutingLineName"].ToString();
                GMouldTypeID = Convert.ToInt32(GroutingDailyDetail.Tables[0].Rows[0]["GMouldTypeID"]);
                CanManyTimes = Convert.ToInt32(GroutingDailyDetail.Tables[0].Rows[0]["CanManyTimes"]);
                GroutingLineDetailID = Convert.ToInt32(GroutingDailyDetail.Tables[0].Rows[0]["GroutingLineDetailID"]);
                SpecialRepair = Convert.ToInt32(GroutingDailyDetail.Tables[0].Rows[0]["SpecialRepairflag"]);
                isReFire = Convert.ToInt32(GroutingDailyDetail.Tables[0].Rows[0]["IsReFire"]);
                if (isReFire > 0)
                {
                    // Copies the refire value onto the entity so that the insert stores it in
                    // isrefire.
                    productionData.IsReFire = isReFire;
                    //重烧坯体缺陷类型默认为2
                    productionData.DefectFlag = (int)DefectFlagEnum.Reburning;

                }
                // DBNull.ToString() gives an empty string, so a NULL logoID leaves logoID as null.
                if (GroutingDailyDetail.Tables[0].Rows[0]["logoID"].ToString() != "")
                {
                    logoID = Convert.ToInt32(GroutingDailyDetail.Tables[0].Rows[0]["logoID"]);
                }
                // The numeric flag is passed back as text; for example, 1 in the database becomes
                // "1".
                SpecialRepairflag = SpecialRepair.ToString();
            }
            // Kiln lookup is skipped for the four dry model types; for those, the kiln fields keep
            // whatever the caller set on the entity.
            if (productionData.ModelType != (int)ProductionRecordingTypeEnum.CarLadenDryModel
                && productionData.ModelType != (int)ProductionRecordingTypeEnum.ConveyorDryModel
                && productionData.ModelType != (int)ProductionRecordingTypeEnum.BasinDryModel
                && productionData.ModelType != (int)ProductionRecordingTypeEnum.HandDryModel)
            {
                DataSet dsKilncar = GetKilnCarInfo(oracleTrConn, productionData.Barcode, sUserInfo);
                if (dsKilncar != null)
                {
                    // Kiln fields are copied only when the first row has a non-empty KilnID;
                    // otherwise the entity's existing kiln values are inserted as they are.
                    if (dsKilncar.Tables[0].Rows[0]["KilnID"].ToString() != "")
                    {
                        productionData.KilnID = Convert.ToInt32(dsKilncar.Tables[0].Rows[0]["KilnID"]);
                        productionData.KilnCode = dsKilncar.Tables[0].Rows[0]["KilnCode"].ToString();
                        productionData.KilnName = dsKilncar.Tables[0].Rows[0]["KilnName"].ToString();
                        productionData.KilnCarID = Convert.ToInt32(dsKilncar.Tables[0].Rows[0]["KilnCarID"]);
                        productionData.KilnCarCode = dsKilncar.Tables[0].Rows[0]["KilnCarCode"].ToString();
                        productionData.KilnCarName = dsKilncar.Tables[0].Rows[0]["KilnCarName"].ToString();
                        productionData.KilnCarBatchNo = dsKilncar.Tables[0].Rows[0]["KilnCarBatchNo"].ToString();
                        // KilnCarPosition is converted with Convert.ToInt32, which throws if the
                        // column is NULL while KilnID is present.
                        productionData.KilnCarPosition = Convert.ToInt32(dsKilncar.Tables[0].Rows[0]["KilnCarPosition"]);
                    }
                }
            }
            // The accountdate column is fed from the :accountdata placeholder, and the special
            // repair flag goes in as the number SpecialRepair, not as its string form.
            string strproduction = @"insert into tp_pm_productiondataIn (productiondataid, barcode, centralizedbatchno, productionlineid, productionlinecode, productionlinename, procedureid, procedurecode, procedurename, proceduremodel, modeltype, piecetype, isreworked, nodetype, ispublicbody, isrefire, organizationid, goodsid, goodscode, goodsname, userid, usercode, username, kilnid, kilncode, kilnname, kilncarid, kilncarcode, kilncarname, kilncarbatchno, kilncarposition, reworkprocedureid, reworkprocedurecode, reworkprocedurename, remarks, accountdate, accountid, GoodsLevelID, GoodsLevelTypeID, createuserid, updateuserid, GroutingDate, GroutingUserID, GroutingUserCode, GroutingNum, GroutingMouldCode, MouldCode,GroutingDailyID,GroutingDailyDetailID,GroutingLineID, GroutingLineCode,GroutingLineName,GMouldTypeID,CanManyTimes,GroutingLineDetailID,SpecialRepairflag,ClassesSettingID,LogoID) values (:productiondataid, :barcode, :centralizedbatchno, :productionlineid, :productionlinecode, :productionlinename, :procedureid, :procedurecode, :procedurename, :proceduremodel, :modeltype, :piecetype, :isreworked, :nodetype, :ispublicbody, :isrefire, :organizationid, :goodsid, :goodscode, :goodsname, :userid, :usercode, :username, :kilnid, :kilncode, :kilnname, :kilncarid, :kilncarcode, :kilncarname, :kilncarbatchno, :kilncarposition, :reworkprocedureid, :reworkprocedurecode, :reworkprocedurename, :remarks, :accountdata, :accountid, :GoodsLevelID, :GoodsLevelTypeID, :createuserid, :updateuserid, :groutingdate, :groutinguserid, :groutingusercode, :groutingnum, :groutingmouldcode, :mouldcode,:groutingdailyid,:groutingdailydetailid,:groutinglineid, :groutinglinecode,:groutinglinename,:gmouldtypeid,:canmanytimes,:groutinglinedetailid,:specialRepairflag,:classesSettingID,:logoID)";


            // Values come from four sources: the entity (partly changed above), the accountDate
            // argument, the logged-in user's AccountID and UserID, and the grouting values read
            // above.
            OracleParameter[] productionParams = new OracleParameter[]
  {
     new OracleParameter(":classesSettingID",productionData.ClassesSettingID),
   new OracleParameter(":productiondataid",productionData.ProductionDataID),//主键ID（手动维护）
   new OracleParameter(":barcode",productionData.Barcode),//条码（手动维护）
   new OracleParameter(":centralizedbatchno",productionData.CentralizedBatchNo),//集中洗泥批次号（手动维护）
   new OracleParameter(":productionlineid",productionData.ProductionLineID),//生产线ID（生产数据BLL类中GetProductionData方法提供）
   new OracleParameter(":productionlinecode",productionData.ProductionLineCode),//生产线编码（生产数据BLL类中GetProductionData方法提供）
   new OracleParameter(":productionlinename",productionData.ProductionLineName),//生产线名称（生产数据BLL类中GetProductionData方法提供）
  
   new OracleParameter(":procedureid",productionData.ProcedureID),//制程ID（生产数据BLL类中GetProductionData方法提供）
   new OracleParameter(":procedurecode",productionData.ProcedureCode),//制程编码（生产数据BLL类中GetProductionData方法提供）
   new OracleParameter(":procedurename",productionData.ProcedureName),//制程名称（生产数据BLL类中GetProductionData方法提供）
  
   new OracleParameter(":proceduremodel",productionData.ProcedureModel),//工序模式（生产数据BLL类中GetProductionData方法提供）
   new OracleParameter(":modeltype",productionData.ModelType),//模式类型（生产数据BLL类中GetProductionData方法提供）
   new OracleParameter(":piecetype",productionData.PieceType),//坯体类型（界面选择）
  
   new OracleParameter(":isreworked",productionData.IsReworked),//是否已返工（生产数据BLL类中GetProductionData方法提供）
   new OracleParameter(":nodetype",productionData.NodeType),//节点类型（界面选择）
  
   new OracleParameter(":ispublicbody",productionData.IsPublicBody),//是否是公用坯（界面选择）
   new OracleParameter(":isrefire",productionData.IsReFire),//是否重烧（界面选择）
  //新增厂部字段
   new OracleParameter(":organizationid",productionData.OrganizationID),//厂部ID
  
   new OracleParameter(":goodsid",productionData.GoodsID),//产品ID（界面录入）
   new OracleParameter(":goodscode",productionData.GoodsCode),//产品编码（界面录入）
   new OracleParameter(":goodsname",productionData.GoodsName),//产品名称（界面录入）
  
   new OracleParameter(":userid",productionData.UserID),//操作员ID（界面录入）
   new OracleParameter(":usercode",productionData.UserCode),//操作员编码（界面录入）
   new OracleParameter(":username",productionData.UserName),//操作员名称（界面录入）
  
   new OracleParameter(":kilnid",productionData.KilnID),//窑炉ID（生产数据BLL类中GetProductionData方法提供）
   new OracleParameter(":kilncode",productionData.KilnCode),//窑炉编码（生产数据BLL类中GetProductionData方法提供）
   new OracleParameter(":kilnname",productionData.KilnName),//窑炉名称（生产数据BLL类中GetProductionData方法提供）
  
   new OracleParameter(":kilncarid",productionData.KilnCarID),//窑车ID（生产数据BLL类中GetProductionData方法提供）
   new OracleParameter(":kilncarcode",productionData.KilnCarCode),//窑车编码（生产数据BLL类中GetProductionData方法提供）
   new OracleParameter(":kilncarname",productionData.KilnCarName),//窑车名称（生产数据BLL类中GetProductionData方法提供）
   new OracleParameter(":kilncarbatchno",productionData.KilnCarBatchNo),//窑车批次号（生产数据BLL类中GetProductionData方法提供）
  
   new OracleParameter(":kilncarposition",productionData.KilnCarPosition),//窑车盘位号（生产数据BLL类中GetProductionData方法提供）
   new OracleParameter(":reworkprocedureid",productionData.ReworkProcedureID),//返工制程ID（生产数据BLL类中GetProductionData方法提供）
   new OracleParameter(":reworkprocedurecode",productionData.ReworkProcedureCode),//返工制程编码（生产数据BLL类中GetProductionData方法提供）
  
   new OracleParameter(":reworkprocedurename",productionData.ReworkProcedureName),//返工制程名称（生产数据BLL类中GetProductionData方法提供）
   new OracleParameter(":remarks",productionData.Remarks),//备注(手动维护）
   new OracleParameter(":accountdata",accountDate),//业务发生日期（生产数据BLL类中GetProductionData方法提供）
   new OracleParameter(":accountid",sUserInfo.AccountID),//帐套ID（登陆的记帐套ID）
   new OracleParameter(":GoodsLevelID",productionData.GoodsLevelID),//产品等级（界面录入）
   new OracleParameter(":GoodsLevelTypeID",productionData.GoodsLevelTypeID),//产品等级分类ID（界面录入）
   new OracleParameter(":createuserid",sUserInfo.UserID),//创建用户ID
   new OracleParameter(":updateuserid",sUserInfo.UserID),//修改用户ID
   new OracleParameter(":groutingdate",GroutingDate),
   new OracleParameter(":groutinguserid",GroutingUserID),
   new OracleParameter(":groutingusercode",GroutingUserCode),
   new OracleParameter(":groutingnum",GroutingNum),
   new OracleParameter(":groutingmouldcode",GroutingMouldCode),
   new OracleParameter(":mouldcode",MouldCode),
   new OracleParameter(":groutingdailyid",GroutingDailyID),
   new OracleParameter(":groutingdailydetailid",GroutingDailyDetailID),
   new OracleParameter(":groutinglineid",GroutingLineID),
   new OracleParameter(":groutinglinecode",GroutingLineCode),
   new OracleParameter(":groutinglinename",GroutingLineName),
   new OracleParameter(":gmouldtypeid",GMouldTypeID),
   new OracleParameter(":canmanytimes",CanManyTimes),
   new OracleParameter(":groutinglinedetailid",GroutingLineDetailID),
    new OracleParameter(":specialRepairflag",SpecialRepair),
   new OracleParameter(":logoID", logoID)
  };

            //设置参数允许为NULL
            foreach (OracleParameter sqlPara in productionParams)
            {
                // Appending "" turns a null value into an empty string. Both null and empty-string
                // values therefore become DBNull: a null logoID and an empty GoodsCode both end up
                // as NULL. Zero numbers become "0" and are kept, as is the default GroutingDate.
                if (string.IsNullOrEmpty(sqlPara.Value + ""))
                {
                    sqlPara.Value = DBNull.Value;
                }
            }

            // ExecuteNonQuery returns the affected row count, and a single-row insert is expected
            // to return 1.
            int countValue = oracleTrConn.ExecuteNonQuery(strproduction, productionParams);
            // The out value is set before the count check, so the caller gets the flag whether the
            // insert succeeded or not.
            OutSpecialRepairflag = SpecialRepairflag;

            //记录操作失败时返回的提示信息
            if (countValue != 1)
            {
                // MSG_CMN_W001 is filled with the barcode label and the save action; the caller
                // decides whether to roll back.
                return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
            }
            // A null return tells the caller the row was inserted.
            return null;
        }
        #endregion

        #region 半成品复检表保存
        /// <summary>
        /// 半成品检验录入保存事件
        /// </summary>
        /// <param name="entityobj">半成品检验实体</param>
        /// <param name="sUserInfo">登陆用户信息</param>
        /// <returns>操作执行提示信息</returns>
        public static ServiceResultEntity AddSemiCheck(SemiCheckEntity[] entityobj, SUserInfo sUserInfo)
        {
            // Unlike AddProductionDataWaster, this method creates, owns and closes its own
            // transaction.
            IDBTransaction oracleTrConn = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            oracleTrConn.IgnoreCase = false;
            ServiceResultEntity serviceResultEntity = new ServiceResultEntity();
            try
            {
                // 打开数据库
                oracleTrConn.Connect();
                // Only the first entity is used. An empty array throws here, and that exception is
                // caught below, rolled back and rethrown.
                SemiCheckEntity semiCheckEntity = entityobj[0];
                string strResult = "";
                // SemiCheckCategory selects one helper. A category matching none of the three
                // leaves strResult empty, so the transaction is committed with nothing written by
                // a helper.
                if (semiCheckEntity.SemiCheckCategory == (int)semiCheckCategoryEnum.Normal)
                {
                    strResult = AddNormalSemiCheck(oracleTrConn, semiCheckEntity, sUserInfo);
                }
                else if (semiCheckEntity.SemiCheckCategory == (int)semiCheckCategoryEnum.ReCheck)
                {
                    strResult = AddReSemiCheck(oracleTrConn, semiCheckEntity, sUserInfo);
                }
                else if (semiCheckEntity.SemiCheckCategory == (int)semiCheckCategoryEnum.Cancel)
                {
                    strResult = AddCancelSemiCheck(oracleTrConn, semiCheckEntity, sUserInfo);
                }
                // An empty or null result means the helper succeeded. A non-empty result is
                // returned as the message with no commit call, and the connection is then closed
                // in finally.
                if (string.IsNullOrEmpty(strResult))
                {
                    oracleTrConn.Commit();
                }
                else
                {
                    serviceResultEntity.Message = strResult;
                }
            }
            catch (Exception ex)
            {
                // Rolls back whatever the helper had written before the failure, then passes the
                // exception on to the caller.
                oracleTrConn.Rollback();
                throw ex;
            }
            finally
            {
                // The state check skips Disconnect when the connection is not open, for example
                // when Connect itself failed.
                if (oracleTrConn.ConnState == ConnectionState.Open)
                {
                    oracleTrConn.Disconnect();
                }
            }
            // On success Message is left unset; callers read a non-empty Message as the helper's
            // warning text.
            return serviceResultEntity;
        }
        #endregion
    }
}
