/*
 * Two private static helpers of PMModuleLogicDAL each record one scanned barcode as a
 * production-data row, working inside a transaction the caller supplies.
 * AddProductionDataCreateTime reads grouting details from the in-production tables and may fill
 * kiln car fields on the entity for some model types. It then inserts into tp_pm_productiondata,
 * including the caller's CreateTime. AddProductionDataDeliverMud reads the grouting daily detail
 * row, marks it as started (and as delivered when isSendBody is set), returns that DataSet, and
 * inserts into tp_pm_productiondataIn. Both return the special-repair flag as a string, turn null
 * or empty parameters into DBNull, and return null on success or a warning text otherwise.
 */
using System;
using System.Data;

using Oracle.DataAccess.Client;
using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Basics.Library;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.Service.CommonModuleLogic;
using System.Linq;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogicDAL
    {
        /// <summary>
        ///生产数据表录入--装窑
        /// </summary>
        /// <param name="oracleTrConn">事务</param>
        /// <param name="accountDate">会计日期</param>
        /// <param name="productionData">生产数据实体</param>
        /// <param name="sUserInfo">用户信息</param>
        private static string AddProductionDataCreateTime(IDBTransaction oracleTrConn, DateTime accountDate, ProductionDataEntity productionData, SUserInfo sUserInfo, out string OutSpecialRepairflag)
        {
            //扫码者是否要执行特别补录
            string InSpecialRepairflag = "";

            #region MyRegion
            // Looks the barcode up in both tp_pm_inproduction and TP_PM_InProductionTrash, so a
            // piece whose row now sits in the trash table still yields its grouting details. UNION
            // merges rows that are identical in every selected column. If the two tables hold
            // differing rows for one barcode, both come back, and with no ORDER BY the first row
            // is not fixed. Only that first row is read below.
            string selectGroutingSql = @"select 
                            GroutingDate,
                                                                   GroutingUserID,
                                                                    GroutingUserCode,
                                                                    GroutingNum,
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
                                                                    SpecialRepairflag

                             from tp_pm_inproduction where barcode=:barcode
                             union
                             select 
                            GroutingDate,
                                                                   GroutingUserID,
                                                                    GroutingUserCode,
                                                                    GroutingNum,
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
                                                                   SpecialRepairflag
                             from TP_PM_InProductionTrash where barcode=:barcode
                            ";
            // The scanned barcode from the entity is the only input to the grouting lookup.
            OracleParameter[] selectGroutingParams = {
                                                         new OracleParameter(":barcode", productionData.Barcode)
                                                     };
            #endregion

            //获取数据从PM_inproduction
            DataSet dsGroutingInfoData = oracleTrConn.GetSqlResultToDs(selectGroutingSql, selectGroutingParams);
            // Defaults used when no grouting row is found are DateTime's default (0001-01-01),
            // zero for the integers and empty strings. After the DBNull pass below, the empty
            // strings become database nulls, while the zeros and the default date are written as
            // real values.
            var GroutingDate = new DateTime();
            int GroutingUserID = 0;
            int SpecialRepairFlag = 0;
            string GroutingUserCode = "";
            int GroutingNum = 0;
            string GroutingMouldCode = "";
            string MouldCode = "";
            int GroutingDailyID = 0;
            int GroutingDailyDetailID = 0;
            int GroutingLineID = 0;
            string GroutingLineCode = "";
            string GroutingLineName = "";
            int GMouldTypeID = 0;
            int CanManyTimes = 0;
            int GroutingLineDetailID = 0;

            // Grouting values are copied only when the query returned a DataSet whose first table
            // has at least one row. Otherwise the defaults above reach the insert and
            // InSpecialRepairflag stays empty.
            if (dsGroutingInfoData != null && dsGroutingInfoData.Tables[0].Rows.Count>0)
            {
                // Convert.ToDateTime and Convert.ToInt32 throw InvalidCastException on DBNull, so
                // every integer and date column read here must hold a value in the matched row.
                // The string columns go through ToString, which turns DBNull into an empty string
                // instead.
                GroutingDate = Convert.ToDateTime(dsGroutingInfoData.Tables[0].Rows[0]["GroutingDate"]);
                GroutingUserID = Convert.ToInt32(dsGroutingInfoData.Tables[0].Rows[0]["GroutingUserID"]);
                GroutingUserCode = dsGroutingInfoData.Tables[0].Rows[0]["GroutingUserCode"].ToString();
                GroutingNum = Convert.ToInt32(dsGroutingInfoData.Tables[0].Rows[0]["GroutingNum"]);
                GroutingMouldCode = dsGroutingInfoData.Tables[0].Rows[0]["GroutingMouldCode"].ToString();
                MouldCode = dsGroutingInfoData.Tables[0].Rows[0]["MouldCode"].ToString();
                GroutingDailyID = Convert.ToInt32(dsGroutingInfoData.Tables[0].Rows[0]["GroutingDailyID"]);
                GroutingDailyDetailID = Convert.ToInt32(dsGroutingInfoData.Tables[0].Rows[0]["GroutingDailyDetailID"]);
                GroutingLineID = Convert.ToInt32(dsGroutingInfoData.Tables[0].Rows[0]["GroutingLineID"]);
                GroutingLineCode = dsGroutingInfoData.Tables[0].Rows[0]["GroutingLineCode"].ToString();
                GroutingLineName = dsGroutingInfoData.Tables[0].Rows[0]["GroutingLineName"].ToString();
                GMouldTypeID = Convert.ToInt32(dsGroutingInfoData.Tables[0].Rows[0]["GMouldTypeID"]);
                CanManyTimes = Convert.ToInt32(dsGroutingInfoData.Tables[0].Rows[0]["CanManyTimes"]);
                GroutingLineDetailID = Convert.ToInt32(dsGroutingInfoData.Tables[0].Rows[0]["GroutingLineDetailID"]);
                // The flag is inserted as an integer. Its string form, for example "1" for a
                // stored 1, is what the caller later receives through OutSpecialRepairflag.
                SpecialRepairFlag = Convert.ToInt32(dsGroutingInfoData.Tables[0].Rows[0]["SpecialRepairflag"]);
                InSpecialRepairflag = SpecialRepairFlag.ToString();
            }


            #region 正品，包含（垫饼机、成型机）
            // Kiln and kiln car fields are looked up only when ModelType is none of 1, 2, 3 or 4.
            // For those four values the insert uses whatever kiln values productionData already
            // carries.
            if (productionData.ModelType != 1 && productionData.ModelType != 2
                && productionData.ModelType != 3 && productionData.ModelType != 4)
            {
                // The lookup is keyed by the barcode and runs on the same transaction, so it can
                // see rows written earlier in that transaction.
                DataSet dsKilnCarInfo = GetKilnCarInfo(oracleTrConn, productionData.Barcode, sUserInfo);
                // A null DataSet leaves the entity's kiln fields as they were.
                if (dsKilnCarInfo != null)
                {
                    // KilnID is tested through ToString, so a DBNull KilnID, which prints as an
                    // empty string, skips every kiln assignment and none of the Convert.ToInt32
                    // calls below run.
                    if (dsKilnCarInfo.Tables[0].Rows[0]["KilnID"].ToString() != "")
                    {
                        // These writes replace the kiln values on productionData before the
                        // parameter array reads them, so the inserted row carries the looked-up
                        // kiln and kiln car.
                        productionData.KilnID = Convert.ToInt32(dsKilnCarInfo.Tables[0].Rows[0]["KilnID"]);
                        productionData.KilnCode = dsKilnCarInfo.Tables[0].Rows[0]["KilnCode"].ToString();
                        productionData.KilnName = dsKilnCarInfo.Tables[0].Rows[0]["KilnName"].ToString();
                        productionData.KilnCarID = Convert.ToInt32(dsKilnCarInfo.Tables[0].Rows[0]["KilnCarID"]);
                        productionData.KilnCarCode = dsKilnCarInfo.Tables[0].Rows[0]["KilnCarCode"].ToString();
                        productionData.KilnCarName = dsKilnCarInfo.Tables[0].Rows[0]["KilnCarName"].ToString();
                        productionData.KilnCarBatchNo = dsKilnCarInfo.Tables[0].Rows[0]["KilnCarBatchNo"].ToString();
                        // KilnCarPosition is converted with Convert.ToInt32, so the row must hold
                        // a numeric position once KilnID is present.
                        productionData.KilnCarPosition = Convert.ToInt32(dsKilnCarInfo.Tables[0].Rows[0]["KilnCarPosition"]);
                    }                   
                }
            }
            #endregion

            // Writes one row to tp_pm_productiondata. It combines the caller's entity, the account
            // date, the account and operator from sUserInfo, the grouting details found above, and
            // productionData.CreateTime, which comes from the caller rather than from the database
            // clock.
            string insertProdDataSql = @"insert into tp_pm_productiondata (
                                         barcode, centralizedbatchno, productionlineid, 
                                         productionlinecode, productionlinename, procedureid, 
                                         procedurecode, procedurename, proceduremodel, 
                                         modeltype, piecetype, isreworked, 
                                         nodetype, ispublicbody, isrefire, 
                                         organizationid, goodsid, goodscode, 
                                         goodsname, userid, usercode, 
                                         username, kilnid, kilncode, 
                                         kilnname, kilncarid, kilncarcode, 
                                         kilncarname, kilncarbatchno, kilncarposition, 
                                         reworkprocedureid, reworkprocedurecode, reworkprocedurename, 
                                         remarks, accountdate, accountid, 
                                         GoodsLevelID, GoodsLevelTypeID, createuserid,
                                         updateuserid, GroutingDate,GroutingUserID,
                                         GroutingUserCode,GroutingNum,GroutingMouldCode,
                                         MouldCode,GroutingDailyID,GroutingDailyDetailID,
                                         GroutingLineID, GroutingLineCode,GroutingLineName,
                                         GMouldTypeID,CanManyTimes,GroutingLineDetailID,
                                         CreateTime,
                                         SpecialRepairflag

                                         ) 
                                         values (
                                         :barcode, :centralizedbatchno, :productionlineid, 
                                         :productionlinecode, :productionlinename, :procedureid, 
                                         :procedurecode, :procedurename, :proceduremodel, 
                                         :modeltype, :piecetype, :isreworked, 
                                         :nodetype, :ispublicbody, :isrefire, 
                                         :organizationid, :goodsid, :goodscode, 
                                         :goodsname, :userid, :usercode, 
                                         :username, :kilnid, :kilncode, 
                                         :kilnname, :kilncarid, :kilncarcode, 
                                         :kilncarname, :kilncarbatchno, :kilncarposition, 
                                         :reworkprocedureid, :reworkprocedurecode, :reworkprocedurename, 
                                         :remarks, :accountdata, :accountid, 
                                         :GoodsLevelID, :GoodsLevelTypeID, :createuserid,
                                         :updateuserid,:groutingdate,:groutinguserid,
                                         :groutingusercode,:groutingnum,:groutingmouldcode,
                                         :mouldcode,:groutingdailyid,:groutingdailydetailid,
                                         :groutinglineid, :groutinglinecode,:groutinglinename,
                                         :gmouldtypeid,:canmanytimes,:groutinglinedetailid,
                                         :CreateTime,
                                         :SpecialRepairflag
                                         )";

            // createuserid and updateuserid both come from sUserInfo.UserID, while userid,
            // usercode and username come from the entity. The worker on the record and the
            // operator who keyed it therefore come from different sources.
            OracleParameter[] insertProdDataParams = {                   
                                                            new OracleParameter(":barcode", productionData.Barcode),
                                                            new OracleParameter(":centralizedbatchno", productionData.CentralizedBatchNo),
                                                            new OracleParameter(":productionlineid", productionData.ProductionLineID),
                                                            new OracleParameter(":productionlinecode", productionData.ProductionLineCode),
                                                            new OracleParameter(":productionlinename", productionData.ProductionLineName),
                                                            new OracleParameter(":procedureid", productionData.CompleteProcedureID),
                                                            new OracleParameter(":procedurecode", productionData.ProcedureCode),
                                                            new OracleParameter(":procedurename", productionData.ProcedureName),
                                                            new OracleParameter(":proceduremodel", productionData.ProcedureModel),
                                                            new OracleParameter(":modeltype", productionData.ModelType),
                                                            new OracleParameter(":piecetype", productionData.PieceType),
                                                            new OracleParameter(":isreworked", productionData.IsReworked),
                                                            new OracleParameter(":nodetype", productionData.NodeType),
                                                            new OracleParameter(":ispublicbody", productionData.IsPublicBody),
                                                            new OracleParameter(":isrefire", productionData.IsReFire),
                                                            new OracleParameter(":organizationid", productionData.OrganizationID),
                                                            new OracleParameter(":goodsid", productionData.GoodsID),
                                                            new OracleParameter(":goodscode", productionData.GoodsCode),
                                                            new OracleParameter(":goodsname", productionData.GoodsName),
                                                            new OracleParameter(":userid", productionData.UserID),
                                                            new OracleParameter(":usercode", productionData.UserCode),
                                                            new OracleParameter(":username", productionData.UserName),
                                                            new OracleParameter(":kilnid", productionData.KilnID),
                                                            new OracleParameter(":kilncode", productionData.KilnCode),
                                                            new OracleParameter(":kilnname", productionData.KilnName),
                                                            new OracleParameter(":kilncarid", productionData.KilnCarID),
                                                            new OracleParameter(":kilncarcode", productionData.KilnCarCode),
                                                            new OracleParameter(":kilncarname", productionData.KilnCarName),
                                                            new OracleParameter(":kilncarbatchno", productionData.KilnCarBatchNo),
                                                            new OracleParameter(":kilncarposition", productionData.KilnCarPosition),
                                                            new OracleParameter(":reworkprocedureid", productionData.ReworkProcedureID),
                                                            new OracleParameter(":reworkprocedurecode", productionData.ReworkProcedureCode),
                                                            new OracleParameter(":reworkprocedurename", productionData.ReworkProcedureName),
                                                            new OracleParameter(":remarks", productionData.Remarks),
                                                            new OracleParameter(":accountdata", accountDate),
                                                            new OracleParameter(":accountid", sUserInfo.AccountID), 
                                                            new OracleParameter(":GoodsLevelID", productionData.GoodsLevelID), 
                                                            new OracleParameter(":GoodsLevelTypeID", productionData.GoodsLevelTypeID), 
                                                            new OracleParameter(":createuserid", sUserInfo.UserID),
                                                            new OracleParameter(":updateuserid", sUserInfo.UserID),
                                                            new OracleParameter(":groutingdate", GroutingDate),
                                                            new OracleParameter(":groutinguserid", GroutingUserID),
                                                            new OracleParameter(":groutingusercode", GroutingUserCode),
                                                            new OracleParameter(":groutingnum", GroutingNum),
                                                            new OracleParameter(":groutingmouldcode", GroutingMouldCode),
                                                            new OracleParameter(":mouldcode", MouldCode),
                                                            new OracleParameter(":groutingdailyid", GroutingDailyID),
                                                            new OracleParameter(":groutingdailydetailid", GroutingDailyDetailID),
                                                            new OracleParameter(":groutinglineid", GroutingLineID),
                                                            new OracleParameter(":groutinglinecode", GroutingLineCode),
                                                            new OracleParameter(":groutinglinename", GroutingLineName),
                                                            new OracleParameter(":gmouldtypeid", GMouldTypeID),
                                                            new OracleParameter(":canmanytimes", CanManyTimes),
                                                            new OracleParameter(":groutinglinedetailid", GroutingLineDetailID),
                                                            new OracleParameter(":CreateTime", productionData.CreateTime),
                                                            new OracleParameter(":specialRepairflag",SpecialRepairFlag)
                                                     };

            // Normalizes every parameter before execution: any value whose string form is empty is
            // replaced with DBNull.Value.
            foreach (OracleParameter insertProdDataParam in insertProdDataParams)
            {
                // Appending an empty string turns a null Value into "", so nulls and empty strings
                // are both caught. For example, a KilnCode of null or "" becomes DBNull, whereas a
                // KilnID of 0 prints as "0" and is stored as zero.
                if (string.IsNullOrEmpty(insertProdDataParam.Value + ""))
                {
                    insertProdDataParam.Value = DBNull.Value;
                }
            }

            // Runs inside the caller's transaction, and exactly one inserted row is the only
            // outcome treated as success.
            int affectedCnt = oracleTrConn.ExecuteNonQuery(insertProdDataSql, insertProdDataParams);
            // The out parameter is set before the count check so it is assigned on both return
            // paths, as C# requires. The caller gets the flag even when the insert count is wrong,
            // and gets an empty string when no grouting row was found.
            OutSpecialRepairflag = InSpecialRepairflag;
            // Any count other than 1 is reported back as text rather than by throwing, so the
            // caller must test the returned string.
            if (affectedCnt != 1)
            {
                // The warning is built from Messages.MSG_CMN_W001 with the words for barcode and
                // save filled into its placeholders.
                return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
            }

            // A null return tells the caller the row was saved.
            return null;
        }

        /// <summary>
        ///送泥——录入
        /// </summary>
        /// <param name="oracleTrConn">事务</param>
        /// <param name="accountDate">会计日期</param>
        /// <param name="productionData">生产数据实体</param>
        /// <param name="sUserInfo">用户信息</param>
        private static string AddProductionDataDeliverMud(IDBTransaction oracleTrConn, DateTime accountDate, ProductionDataEntity productionData, SUserInfo sUserInfo, out string OutSpecialRepairflag,out DataSet outGroutingProduct ,bool isSendBody = false)
        {
            // Stays empty unless a grouting daily detail row is found for the barcode. Its final
            // value is handed back through OutSpecialRepairflag.
            string InSpecialRepairflag = "";

            #region MyRegion
            // Reads the grouting record directly from tp_pm_GroutingDailyDetail. UserID, UserCode
            // and GroutingCount are aliased to GroutingUserID, GroutingUserCode and GroutingNum,
            // so the reads below use the same names as in AddProductionDataCreateTime. This query
            // also fetches ClassesSettingID and LogoID, which feed the insert further down.
            string selectGroutingSql = @"select    GroutingDate,
                                    ClassesSettingID,
                                    UserID as GroutingUserID,
                                    UserCode as GroutingUserCode,
                                    GroutingCount as GroutingNum,
                                    GroutingMouldCode,
                                    MouldCode,
                                    GroutingDailyID,
                                    GroutingDailyDetailID,
                                    GroutingLineID,
                                    GroutingLineCode,
                                    GroutingLineName,
                                    GroutingLineDetailID,
                                    SpecialRepairflag,
                                    goodsid,
                                    goodscode,
                                    goodsname,
                                    GMouldTypeID, 
                                    CanManyTimes,
                                    LogoID
                                    from tp_pm_GroutingDailyDetail
                                    where tp_pm_GroutingDailyDetail.Barcode=:Barcode";

            // Binds the scanned barcode. If several detail rows share that barcode, only the first
            // returned row is read.
            OracleParameter[] selectGroutingParams = { 
                                                        new OracleParameter(":Barcode", productionData.Barcode)
                                                     };
            #endregion
            

            // This same DataSet object is later handed out through outGroutingProduct. The caller
            // therefore sees exactly what this query produced, including a null or empty result.
            DataSet dsGroutingInfoData = oracleTrConn.GetSqlResultToDs(selectGroutingSql, selectGroutingParams);
            // Defaults match AddProductionDataCreateTime: the default date, zeros and empty
            // strings whenever no detail row exists.
            var GroutingDate = new DateTime();
            int GroutingUserID = 0;
            int SpecialRepairFlag = 0;
            string GroutingUserCode = "";
            int GroutingNum = 0;
            string GroutingMouldCode = "";
            string MouldCode = "";
            int GroutingDailyID = 0;
            int GroutingDailyDetailID = 0;
            int GroutingLineID = 0;
            string GroutingLineCode = "";
            string GroutingLineName = "";
            int GMouldTypeID = 0;
            int CanManyTimes = 0;
            int GroutingLineDetailID = 0;
            // These are nullable, so when no row is found, or LogoID is DBNull, they stay null.
            // The DBNull pass later stores them as database nulls rather than zero.
            int? classesSettingID = null;
            int? logoID = null;

            // All reads and both updates below happen only when a detail row exists. With no row,
            // the insert still runs using the defaults.
            if (dsGroutingInfoData != null && dsGroutingInfoData.Tables[0].Rows.Count > 0)
            {

                // As in the other method, each Convert call throws on a DBNull column, so these
                // columns must be filled in the detail row.
                GroutingDate = Convert.ToDateTime(dsGroutingInfoData.Tables[0].Rows[0]["GroutingDate"]);
                GroutingUserID = Convert.ToInt32(dsGroutingInfoData.Tables[0].Rows[0]["GroutingUserID"]);
                GroutingUserCode = dsGroutingInfoData.Tables[0].Rows[0]["GroutingUserCode"].ToString();
                GroutingNum = Convert.ToInt32(dsGroutingInfoData.Tables[0].Rows[0]["GroutingNum"]);
                GroutingMouldCode = dsGroutingInfoData.Tables[0].Rows[0]["GroutingMouldCode"].ToString();
                MouldCode = dsGroutingInfoData.Tables[0].Rows[0]["MouldCode"].ToString();
                GroutingDailyID = Convert.ToInt32(dsGroutingInfoData.Tables[0].Rows[0]["GroutingDailyID"]);
                GroutingDailyDetailID = Convert.ToInt32(dsGroutingInfoData.Tables[0].Rows[0]["GroutingDailyDetailID"]);
                GroutingLineID = Convert.ToInt32(dsGroutingInfoData.Tables[0].Rows[0]["GroutingLineID"]);
                GroutingLineCode = dsGroutingInfoData.Tables[0].Rows[0]["GroutingLineCode"].ToString();
                GroutingLineName = dsGroutingInfoData.Tables[0].Rows[0]["GroutingLineName"].ToString();
                GMouldTypeID = Convert.ToInt32(dsGroutingInfoData.Tables[0].Rows[0]["GMouldTypeID"]);
                CanManyTimes = Convert.ToInt32(dsGroutingInfoData.Tables[0].Rows[0]["CanManyTimes"]);
                GroutingLineDetailID = Convert.ToInt32(dsGroutingInfoData.Tables[0].Rows[0]["GroutingLineDetailID"]);
                SpecialRepairFlag = Convert.ToInt32(dsGroutingInfoData.Tables[0].Rows[0]["SpecialRepairflag"]);
                InSpecialRepairflag = SpecialRepairFlag.ToString();
                // The class setting depends on IsPublicBody's string form. Unless it is "1", the
                // row's ClassesSettingID is used. When it is "1", productionData.ClassesSettingID
                // wins if it has a value, and the row is the fallback. Example: IsPublicBody 1
                // with ClassesSettingID 7 on the entity stores 7 whatever the row holds.
                if (productionData.IsPublicBody.ToString() != "1")
                    classesSettingID = Convert.ToInt32(dsGroutingInfoData.Tables[0].Rows[0]["ClassesSettingID"]);
                else
                    classesSettingID = productionData.ClassesSettingID ?? Convert.ToInt32(dsGroutingInfoData.Tables[0].Rows[0]["ClassesSettingID"]);
                // LogoID is the one column checked for DBNull before conversion, so a missing logo
                // leaves logoID null instead of throwing.
                if (dsGroutingInfoData.Tables[0].Rows[0]["LogoID"] != System.DBNull.Value)  //如果LogoID不为空的话
                {
                    logoID = Convert.ToInt32(dsGroutingInfoData.Tables[0].Rows[0]["LogoID"]);                
                }                         
                #region 更新送泥时间及送泥标志
                // Only when isSendBody is true (it defaults to false) is the detail row marked
                // delivered. The update sets the delivery flag to 1, takes the time from the
                // database's sysdate, records the entity's user as deliverer, and copies
                // ispublicbody from the entity.
                if (isSendBody)//标记是公坯送入生产记录
                {
                    // The update targets the GroutingDailyDetailID just read, which is appended to
                    // the SQL text, while the user and public-body values are bound as parameters.
                    // The query string variable is reused to hold this statement.
                    selectGroutingSql = "update TP_PM_GroutingDailyDetail set ispublicbody=:ispublicbody, DELIVERFLAG=1,DELIVERTIME=sysdate,deliveruserid=:deliveruserid,deliverusercode=:deliverusercode where GroutingDailyDetailID=" + GroutingDailyDetailID;
                    OracleParameter[] deliverParams ={
                                                     new OracleParameter(":deliveruserid", productionData.UserID),
                                                     new OracleParameter(":deliverusercode", productionData.UserCode),
                                                     new OracleParameter(":ispublicbody", productionData.IsPublicBody)
                                                 };
                    // Runs on the caller's transaction, the same one used for the insert below.
                    oracleTrConn.ExecuteNonQuery(selectGroutingSql, deliverParams);
                }
                #endregion
                //更新为1时，在载模记录界面就显示送泥标记
               selectGroutingSql = "update TP_PM_GroutingDailyDetail set BEGINNINGFLAG = '1' where Barcode=:barcode";
               // BEGINNINGFLAG is keyed by barcode, not by detail ID like the delivery update. It
               // therefore marks every detail row carrying this barcode, regardless of isSendBody.
               OracleParameter[] beginningParams = {
                                                       new OracleParameter(":barcode", productionData.Barcode)
                                                   };
               // Executes before the insert, so a failed insert reported below still leaves this
               // update pending in the caller's transaction.
               oracleTrConn.ExecuteNonQuery(selectGroutingSql, beginningParams);
            }

            //从生产数据表录入时，不传送泥界面录入的数据到中心统一编号表
            outGroutingProduct = dsGroutingInfoData;

            // Unlike AddProductionDataCreateTime, this writes to tp_pm_productiondataIn. It
            // supplies productiondataid from the entity, adds ClassesSettingID and LogoID, and has
            // no CreateTime column. outGroutingProduct has already been set to the raw grouting
            // DataSet by this point.
            string insertProdDataInSql = @"insert into tp_pm_productiondataIn (productiondataid,
                                         barcode, centralizedbatchno, productionlineid, 
                                         productionlinecode, productionlinename, procedureid, 
                                         procedurecode, procedurename, proceduremodel, 
                                         modeltype, piecetype, isreworked, 
                                         nodetype, ispublicbody, isrefire, 
                                         organizationid, goodsid, goodscode, 
                                         goodsname, userid, usercode, 
                                         username, kilnid, kilncode, 
                                         kilnname, kilncarid, kilncarcode, 
                                         kilncarname, kilncarbatchno, kilncarposition, 
                                         reworkprocedureid, reworkprocedurecode, reworkprocedurename, 
                                         remarks, accountdate, accountid, 
                                         GoodsLevelID, GoodsLevelTypeID, createuserid,
                                         updateuserid, GroutingDate,GroutingUserID,
                                         GroutingUserCode,GroutingNum,GroutingMouldCode,
                                         MouldCode,GroutingDailyID,GroutingDailyDetailID,
                                         GroutingLineID, GroutingLineCode,GroutingLineName,
                                         GMouldTypeID,CanManyTimes,GroutingLineDetailID,
                                         SpecialRepairflag,ClassesSettingID,LogoID
                                         ) 
                                         values (:productiondataid,
                                         :barcode, :centralizedbatchno, :productionlineid, 
                                         :productionlinecode, :productionlinename, :procedureid, 
                                         :procedurecode, :procedurename, :proceduremodel, 
                                         :modeltype, :piecetype, :isreworked, 
                                         :nodetype, :ispublicbody, :isrefire, 
                                         :organizationid, :goodsid, :goodscode, 
                                         :goodsname, :userid, :usercode, 
                                         :username, :kilnid, :kilncode, 
                                         :kilnname, :kilncarid, :kilncarcode, 
                                         :kilncarname, :kilncarbatchno, :kilncarposition, 
                                         :reworkprocedureid, :reworkprocedurecode, :reworkprocedurename, 
                                         :remarks, :accountdata, :accountid, 
                                         :GoodsLevelID, :GoodsLevelTypeID, :createuserid,
                                         :updateuserid,:groutingdate,:groutinguserid,
                                         :groutingusercode,:groutingnum,:groutingmouldcode,
                                         :mouldcode,:groutingdailyid,:groutingdailydetailid,
                                         :groutinglineid, :groutinglinecode,
                                         :groutinglinename,
                                         :gmouldtypeid,:canmanytimes,:groutinglinedetailid,
                                         :specialRepairflag,
                                         :classesSettingID,
                                         :LogoID)";

            // classesSettingID and logoID are nullable ints. When they are null, their Value
            // prints as an empty string and the loop below stores DBNull.
            OracleParameter[] productionDataInParams = {
                                                       new OracleParameter(":classesSettingID", classesSettingID),
                                                       new OracleParameter(":productiondataid", productionData.ProductionDataID),
                                                            new OracleParameter(":barcode", productionData.Barcode),
                                                            new OracleParameter(":centralizedbatchno", productionData.CentralizedBatchNo),
                                                            new OracleParameter(":productionlineid", productionData.ProductionLineID),
                                                            new OracleParameter(":productionlinecode", productionData.ProductionLineCode),
                                                            new OracleParameter(":productionlinename", productionData.ProductionLineName),
                                                            new OracleParameter(":procedureid", productionData.CompleteProcedureID),
                                                            new OracleParameter(":procedurecode", productionData.ProcedureCode),
                                                            new OracleParameter(":procedurename", productionData.ProcedureName),
                                                            new OracleParameter(":proceduremodel", productionData.ProcedureModel),
                                                            new OracleParameter(":modeltype", productionData.ModelType),
                                                            new OracleParameter(":piecetype", productionData.PieceType),
                                                            new OracleParameter(":isreworked", productionData.IsReworked),
                                                            new OracleParameter(":nodetype", productionData.NodeType),
                                                            new OracleParameter(":ispublicbody", productionData.IsPublicBody),
                                                            new OracleParameter(":isrefire", productionData.IsReFire),
                                                            new OracleParameter(":organizationid", productionData.OrganizationID),
                                                            new OracleParameter(":goodsid", productionData.GoodsID),
                                                            new OracleParameter(":goodscode", productionData.GoodsCode),
                                                            new OracleParameter(":goodsname", productionData.GoodsName),
                                                            new OracleParameter(":userid", productionData.UserID),
                                                            new OracleParameter(":usercode", productionData.UserCode),
                                                            new OracleParameter(":username", productionData.UserName),
                                                            new OracleParameter(":kilnid", productionData.KilnID),
                                                            new OracleParameter(":kilncode", productionData.KilnCode),
                                                            new OracleParameter(":kilnname", productionData.KilnName),
                                                            new OracleParameter(":kilncarid", productionData.KilnCarID),
                                                            new OracleParameter(":kilncarcode", productionData.KilnCarCode),
                                                            new OracleParameter(":kilncarname", productionData.KilnCarName),
                                                            new OracleParameter(":kilncarbatchno", productionData.KilnCarBatchNo),
                                                            new OracleParameter(":kilncarposition", productionData.KilnCarPosition),
                                                            new OracleParameter(":reworkprocedureid", productionData.ReworkProcedureID),
                                                            new OracleParameter(":reworkprocedurecode", productionData.ReworkProcedureCode),
                                                            new OracleParameter(":reworkprocedurename", productionData.ReworkProcedureName),
                                                            new OracleParameter(":remarks", productionData.Remarks),
                                                            new OracleParameter(":accountdata", accountDate),
                                                            new OracleParameter(":accountid", sUserInfo.AccountID), 
                                                            new OracleParameter(":GoodsLevelID", productionData.GoodsLevelID), 
                                                            new OracleParameter(":GoodsLevelTypeID", productionData.GoodsLevelTypeID), 
                                                            new OracleParameter(":createuserid", sUserInfo.UserID),
                                                            new OracleParameter(":updateuserid", sUserInfo.UserID),
                                                            new OracleParameter(":groutingdate", GroutingDate),
                                                            new OracleParameter(":groutinguserid", GroutingUserID),
                                                            new OracleParameter(":groutingusercode", GroutingUserCode),
                                                            new OracleParameter(":groutingnum", GroutingNum),
                                                            new OracleParameter(":groutingmouldcode", GroutingMouldCode),
                                                            new OracleParameter(":mouldcode", MouldCode),
                                                            new OracleParameter(":groutingdailyid", GroutingDailyID),
                                                            new OracleParameter(":groutingdailydetailid", GroutingDailyDetailID),
                                                            new OracleParameter(":groutinglineid", GroutingLineID),
                                                            new OracleParameter(":groutinglinecode", GroutingLineCode),
                                                            new OracleParameter(":groutinglinename", GroutingLineName),
                                                            new OracleParameter(":gmouldtypeid", GMouldTypeID),
                                                            new OracleParameter(":canmanytimes", CanManyTimes),
                                                            new OracleParameter(":groutinglinedetailid", GroutingLineDetailID),
                                                            new OracleParameter(":specialRepairflag", SpecialRepairFlag),
                                                            new OracleParameter(":LogoID", logoID)
                                                     };

            // Same normalization as in AddProductionDataCreateTime: null or empty values become
            // DBNull, while numbers such as 0 and the default GroutingDate are kept as they are.
            foreach (OracleParameter productionDataInParam in productionDataInParams)
            {
                if (string.IsNullOrEmpty(productionDataInParam.Value + ""))
                {
                    productionDataInParam.Value = DBNull.Value;
                }
            }

            // The insert runs after the updates above on the same transaction. Anything other than
            // one inserted row is reported as failure.
            int affectedInCnt = oracleTrConn.ExecuteNonQuery(insertProdDataInSql, productionDataInParams);
            // Assigned here so both returns leave the flag set. It holds "" when no detail row was
            // found, otherwise the row's flag as text.
            OutSpecialRepairflag = InSpecialRepairflag;
            if (affectedInCnt != 1)
            {
                // Same warning text as the other method, built from MSG_CMN_W001 with the barcode
                // and save arguments.
                return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
            }
            // A null return means the production-data-in row was written.
            return null;
        }
    }
}
