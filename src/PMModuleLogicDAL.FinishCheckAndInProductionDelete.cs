/*
 * Records a finish-check result for one barcode and removes that barcode's work-in-progress row,
 * all on the caller's IDBTransaction. AddFinishCheckProductionData gathers grouting details for
 * the barcode and, for some model types, kiln-car details. It checks that a refire grade comes
 * with a rework procedure, then inserts one row into tp_pm_productiondataIn. DeleteInProduction
 * copies the tp_pm_inproduction row into TP_PM_InProductionTrash, unless the product is finished,
 * and then deletes it. Because the grouting lookup also reads the trash table, the grouting data
 * is still found after DeleteInProduction has moved the row, but not after a finished-product
 * delete, which does not copy. Both methods return null on success or a formatted message on
 * failure, and leave commit or rollback to the caller.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Sql;

using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Service.CommonModuleLogic;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.Basics.BaseResources;


using Oracle.DataAccess.Client;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogicDAL
    {

        /// <summary>
        /// Returns null when exactly one row was inserted, otherwise a message string.
        /// OutSpecialRepairflag receives the SpecialRepairflag read from the grouting source as
        /// text, or "" when no source row was found or when the refire check fails. productionData
        /// is changed in place: IsReFire, DefectFlag and the kiln fields may be overwritten before
        /// the insert, so the caller sees those values afterwards.
        /// </summary>
        private static string AddFinishCheckProductionData(IDBTransaction oracleTrConn,
                                                            DateTime accountDate,
                                                            ProductionDataEntity productionData,
                                                            SUserInfo sUserInfo, out string OutSpecialRepairflag)
        {
            // Holds the grouting lookup query; which one depends on the node type chosen below.
            string SQL = "";
            // Stays "" unless a grouting source row is found; it is what OutSpecialRepairflag
            // receives on the normal path.
            string SpecialRepairflag1 = "";
            // For NodeType 1 the grouting data comes from TP_PM_GroutingDailyDetail. GMouldTypeID
            // and CanManyTimes are pulled from the parent TP_PM_GroutingDaily row by correlated
            // subqueries, and IsReFire is fixed at 0. This query has no logoid column, which is
            // why the read below checks Columns.Contains.
            if (productionData.NodeType == 1)
            {
                SQL = @"select TP_PM_GroutingDailyDetail.GroutingDate,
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
                // For any other node type the same columns, plus IsReFire and logoid, are read
                // from both tp_pm_inproduction and TP_PM_InProductionTrash. UNION drops rows that
                // are identical in every column. If the two tables hold differing rows for the
                // barcode, both are returned in no set order, and only the first is used below.
                SQL = @"select 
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
                                                                    SpecialRepairflag,
                                                                    IsReFire,
                                                                    Logoid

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
                                                                    SpecialRepairflag,
                                                                    IsReFire,
                                                                    logoid
                             from TP_PM_InProductionTrash where barcode=:barcode
                            ";



            }
            // The barcode is the only filter value for the lookup query.
            OracleParameter[] para39 = new OracleParameter[]{
                    new OracleParameter(":barcode", productionData.Barcode)
                    };

            // If the set is null, or its first table has no rows, the defaults declared below are
            // kept and inserted as they are.
            DataSet dsInProduction = oracleTrConn.GetSqlResultToDs(SQL, para39);
            // Defaults used when no grouting row exists: default(DateTime) for the date, 0 for the
            // numbers, "" for the codes and null for logoid. In the null-to-DBNull pass before the
            // insert, the "" codes and the null logoid become NULL. The zeros and the default date
            // are not empty as text, so they are stored as values.
            DateTime GroutingDate = new DateTime();
            int GroutingUserID = 0;
            int GroutingNum = 0;
            int GroutingDailyID = 0;
            int GroutingDailyDetailID = 0;
            int GroutingLineID = 0;
            int GMouldTypeID = 0;
            int CanManyTimes = 0;
            int GroutingLineDetailID = 0;
            int SpecialRepairflag = 0;
            string GroutingUserCode = "";
            string GroutingMouldCode = "";
            string MouldCode = "";
            string GroutingLineCode = "";
            string GroutingLineName = "";
            int IsReFire = 0;
            // Nullable so that a missing or empty logoid can be stored as NULL rather than 0.
            int? logoid = null;

            // Only the first row of the first table is read.
            if (dsInProduction != null && dsInProduction.Tables[0].Rows.Count > 0)
            {
                // Convert.ToDateTime and Convert.ToInt32 throw on DBNull, so a NULL in any of
                // these converted columns raises an exception here. That exception leaves this
                // method before any insert happens.
                GroutingDate = Convert.ToDateTime(dsInProduction.Tables[0].Rows[0]["GroutingDate"]);
                GroutingUserID = Convert.ToInt32(dsInProduction.Tables[0].Rows[0]["GroutingUserID"]);
                GroutingUserCode = dsInProduction.Tables[0].Rows[0]["GroutingUserCode"].ToString();
                GroutingNum = Convert.ToInt32(dsInProduction.Tables[0].Rows[0]["GroutingNum"]);
                GroutingMouldCode = dsInProduction.Tables[0].Rows[0]["GroutingMouldCode"].ToString();
                MouldCode = dsInProduction.Tables[0].Rows[0]["MouldCode"].ToString();
                GroutingDailyID = Convert.ToInt32(dsInProduction.Tables[0].Rows[0]["GroutingDailyID"]);
                GroutingDailyDetailID = Convert.ToInt32(dsInProduction.Tables[0].Rows[0]["GroutingDailyDetailID"]);
                GroutingLineID = Convert.ToInt32(dsInProduction.Tables[0].Rows[0]["GroutingLineID"]);
                GroutingLineCode = dsInProduction.Tables[0].Rows[0]["GroutingLineCode"].ToString();
                GroutingLineName = dsInProduction.Tables[0].Rows[0]["GroutingLineName"].ToString();
                GMouldTypeID = Convert.ToInt32(dsInProduction.Tables[0].Rows[0]["GMouldTypeID"]);
                CanManyTimes = Convert.ToInt32(dsInProduction.Tables[0].Rows[0]["CanManyTimes"]);
                GroutingLineDetailID = Convert.ToInt32(dsInProduction.Tables[0].Rows[0]["GroutingLineDetailID"]);
                SpecialRepairflag = Convert.ToInt32(dsInProduction.Tables[0].Rows[0]["SpecialRepairflag"]);
                IsReFire = Convert.ToInt32(dsInProduction.Tables[0].Rows[0]["IsReFire"]);
                // Both checks are needed: the NodeType 1 query has no logoid column at all, and
                // DBNull.ToString() returns "", so a NULL logoid leaves logoid as null.
                if (dsInProduction.Tables[0].Columns.Contains("logoid") && dsInProduction.Tables[0].Rows[0]["logoid"].ToString() != "")
                {
                    logoid = Convert.ToInt32(dsInProduction.Tables[0].Rows[0]["logoid"]);
                }
                // Only a positive IsReFire from the in-production or trash row changes the entity;
                // it then marks DefectFlag as 2. With 0, which the NodeType 1 query always yields,
                // the caller's IsReFire and DefectFlag are inserted unchanged.
                if (IsReFire > 0)
                {
                    productionData.IsReFire = IsReFire;
                    productionData.DefectFlag = 2;
                }

                // Converted to text for the out parameter, e.g. a stored flag of 1 becomes "1".
                SpecialRepairflag1 = SpecialRepairflag.ToString();

            }
            // Kiln-car details are looked up only when ModelType is outside 1 to 4; for 1, 2, 3
            // and 4 the kiln fields keep whatever the caller put in productionData.
            if (productionData.ModelType != 1
                 && productionData.ModelType != 2
                 && productionData.ModelType != 3
                 && productionData.ModelType != 4)
            {

                // Looks up kiln-car data for the barcode through GetFinishCheckKilnCarInfo on the
                // same transaction.
                DataSet dsKilnCarInfo = GetFinishCheckKilnCarInfo(oracleTrConn, productionData.Barcode, sUserInfo);

                if (dsKilnCarInfo != null)
                {
                    // The kiln fields are overwritten only when the first row carries a non-empty
                    // KilnID; a NULL KilnID reads as "" and leaves the caller's values in place.
                    if (dsKilnCarInfo.Tables[0].Rows[0]["KilnID"].ToString() != "")
                    {
                        productionData.KilnID = Convert.ToInt32(dsKilnCarInfo.Tables[0].Rows[0]["KilnID"]);
                        productionData.KilnCode = dsKilnCarInfo.Tables[0].Rows[0]["KilnCode"].ToString();
                        productionData.KilnName = dsKilnCarInfo.Tables[0].Rows[0]["KilnName"].ToString();
                        productionData.KilnCarID = Convert.ToInt32(dsKilnCarInfo.Tables[0].Rows[0]["KilnCarID"]);
                        productionData.KilnCarCode = dsKilnCarInfo.Tables[0].Rows[0]["KilnCarCode"].ToString();
                        productionData.KilnCarName = dsKilnCarInfo.Tables[0].Rows[0]["KilnCarName"].ToString();
                        productionData.KilnCarBatchNo = dsKilnCarInfo.Tables[0].Rows[0]["KilnCarBatchNo"].ToString();
                        productionData.KilnCarPosition = Convert.ToInt32(dsKilnCarInfo.Tables[0].Rows[0]["KilnCarPosition"]);
                    }
                }

            }

            // GoodsLevelTypeID 6 is the refire grade named in the message. This check runs after
            // the lookups but before any insert, so a rejected call writes nothing.
            if (Convert.ToInt32(productionData.GoodsLevelTypeID) == 6)//重烧
            {
                // A missing ReworkProcedureID and a value of 0 are both rejected.
                if (productionData.ReworkProcedureID == null || Convert.ToInt32(productionData.ReworkProcedureID) == 0)
                {
                    OutSpecialRepairflag = "";
                    // The message has no format placeholders, so String.Format returns it
                    // unchanged and ignores the two extra arguments.
                    return String.Format("产品分级【重烧】必须填写返工工序", "条码", "保存");
                }
            }

            // A null checkTime makes the insert use the database clock (sysdate) instead of a
            // client-supplied time.
            DateTime? checkTime = null;
            // Any non-null IsPDA selects PDACheckTime, whatever IsPDA's value, and in that case
            // CheckTime is ignored even if set. In the other branch only CheckTime is considered.
            // A value whose text is empty counts as absent.
            if (productionData.IsPDA != null)
            {
                if (productionData.PDACheckTime != null)
                {
                    if (productionData.PDACheckTime.ToString() != String.Empty)
                    {
                        checkTime = Convert.ToDateTime(productionData.PDACheckTime);
                    }
                }
            }
            else
            {
                if (productionData.CheckTime != null)
                {
                    if (productionData.CheckTime.ToString() != String.Empty)
                    {
                        checkTime = Convert.ToDateTime(productionData.CheckTime);
                    }
                }
            }


            // The statement is left open after ":logoid," on purpose; the last value, CheckTime,
            // is appended below as either sysdate or the :checkTime placeholder.
            string strSQL = "insert into tp_pm_productiondataIn (productiondataid, barcode, centralizedbatchno, productionlineid, productionlinecode, productionlinename, procedureid, procedurecode, procedurename, proceduremodel, modeltype, piecetype, isreworked, nodetype, ispublicbody, isrefire, organizationid, goodsid, goodscode, goodsname, userid, usercode, username, kilnid, kilncode, kilnname, kilncarid, kilncarcode, kilncarname, kilncarbatchno, kilncarposition, reworkprocedureid, reworkprocedurecode, reworkprocedurename, remarks, accountdate, accountid, GoodsLevelID, GoodsLevelTypeID, createuserid, updateuserid, GroutingDate, GroutingUserID, GroutingUserCode, GroutingNum, GroutingMouldCode, MouldCode,GroutingDailyID,GroutingDailyDetailID,GroutingLineID, GroutingLineCode,GroutingLineName,GMouldTypeID,CanManyTimes,GroutingLineDetailID,SpecialRepairflag,ClassesSettingID,LogoID,CheckTime) values (:productiondataid, :barcode, :centralizedbatchno, :productionlineid, :productionlinecode, :productionlinename, :procedureid, :procedurecode, :procedurename, :proceduremodel, :modeltype, :piecetype, :isreworked, :nodetype, :ispublicbody, :isrefire, :organizationid, :goodsid, :goodscode, :goodsname, :userid, :usercode, :username, :kilnid, :kilncode, :kilnname, :kilncarid, :kilncarcode, :kilncarname, :kilncarbatchno, :kilncarposition, :reworkprocedureid, :reworkprocedurecode, :reworkprocedurename, :remarks, :accountdata, :accountid, :GoodsLevelID, :GoodsLevelTypeID, :createuserid, :updateuserid, :groutingdate, :groutinguserid, :groutingusercode, :groutingnum, :groutingmouldcode, :mouldcode,:groutingdailyid,:groutingdailydetailid,:groutinglineid, :groutinglinecode,:groutinglinename,:gmouldtypeid,:canmanytimes,:groutinglinedetailid,:specialRepairflag,:classesSettingID,:logoid,";
            // Example: a PDA call with PDACheckTime set ends the values list with ":checkTime)",
            // while a call with no time at all ends it with "sysdate)".
            if (checkTime == null)
            {
                strSQL = strSQL + "sysdate" + ")";
            }
            else
            {
                strSQL = strSQL + ":checkTime" + ")";
            }

            // The two arrays below are identical except for the trailing :checkTime parameter.
            // That parameter exists only when the statement contains the :checkTime placeholder,
            // so any column added to the insert has to be added to both arrays.
            OracleParameter[] para = null;
            if (checkTime != null)
            {
                // Built when a client check time is known; the last entry binds that time to
                // :checkTime.
                para = new OracleParameter[]{
                    new OracleParameter(":classesSettingID", productionData.ClassesSettingID),
                    new OracleParameter(":productiondataid", productionData.ProductionDataID),
					new OracleParameter(":barcode", productionData.Barcode),
					new OracleParameter(":centralizedbatchno",productionData.CentralizedBatchNo),
					new OracleParameter(":productionlineid",productionData.ProductionLineID),
					new OracleParameter(":productionlinecode",productionData.ProductionLineCode),
					new OracleParameter(":productionlinename",productionData.ProductionLineName),
					new OracleParameter(":procedureid",productionData.CompleteProcedureID),
					new OracleParameter(":procedurecode",productionData.ProcedureCode),
					new OracleParameter(":procedurename",productionData.ProcedureName),
					new OracleParameter(":proceduremodel",productionData.ProcedureModel),
					new OracleParameter(":modeltype",productionData.ModelType),
					new OracleParameter(":piecetype",productionData.PieceType),
					new OracleParameter(":isreworked",productionData.IsReworked),
					new OracleParameter(":nodetype",productionData.NodeType),
					new OracleParameter(":ispublicbody",productionData.IsPublicBody),
					new OracleParameter(":isrefire",productionData.IsReFire),
					new OracleParameter(":organizationid",productionData.OrganizationID),
					new OracleParameter(":goodsid",productionData.GoodsID),
					new OracleParameter(":goodscode",productionData.GoodsCode),
					new OracleParameter(":goodsname",productionData.GoodsName),
					new OracleParameter(":userid",productionData.UserID),
					new OracleParameter(":usercode",productionData.UserCode),
					new OracleParameter(":username",productionData.UserName),
					new OracleParameter(":kilnid",productionData.KilnID),
					new OracleParameter(":kilncode",productionData.KilnCode),
					new OracleParameter(":kilnname",productionData.KilnName),
					new OracleParameter(":kilncarid",productionData.KilnCarID),
					new OracleParameter(":kilncarcode",productionData.KilnCarCode),
					new OracleParameter(":kilncarname",productionData.KilnCarName),
					new OracleParameter(":kilncarbatchno",productionData.KilnCarBatchNo),
					new OracleParameter(":kilncarposition",productionData.KilnCarPosition),
					new OracleParameter(":reworkprocedureid",productionData.ReworkProcedureID),
					new OracleParameter(":reworkprocedurecode",productionData.ReworkProcedureCode),
					new OracleParameter(":reworkprocedurename",productionData.ReworkProcedureName),
					new OracleParameter(":remarks",productionData.Remarks),
					new OracleParameter(":accountdata", accountDate),
					new OracleParameter(":accountid", sUserInfo.AccountID),//---增加记帐套ID
					new OracleParameter(":GoodsLevelID",productionData.GoodsLevelID),
					new OracleParameter(":GoodsLevelTypeID",productionData.GoodsLevelTypeID),
					new OracleParameter(":createuserid",sUserInfo.UserID),
					new OracleParameter(":updateuserid",sUserInfo.UserID),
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
                    new OracleParameter(":specialRepairflag",SpecialRepairflag),
                    new OracleParameter(":logoid",logoid),
					new OracleParameter(":checkTime",checkTime)
				};
            }
            else
            {
                // Built when CheckTime falls back to sysdate; it has no :checkTime entry because
                // the statement has no such placeholder.
                para = new OracleParameter[]{
                    new OracleParameter(":classesSettingID", productionData.ClassesSettingID),
                    new OracleParameter(":productiondataid", productionData.ProductionDataID),
					new OracleParameter(":barcode", productionData.Barcode),
					new OracleParameter(":centralizedbatchno",productionData.CentralizedBatchNo),
					new OracleParameter(":productionlineid",productionData.ProductionLineID),
					new OracleParameter(":productionlinecode",productionData.ProductionLineCode),
					new OracleParameter(":productionlinename",productionData.ProductionLineName),
					new OracleParameter(":procedureid",productionData.CompleteProcedureID),
					new OracleParameter(":procedurecode",productionData.ProcedureCode),
					new OracleParameter(":procedurename",productionData.ProcedureName),
					new OracleParameter(":proceduremodel",productionData.ProcedureModel),
					new OracleParameter(":modeltype",productionData.ModelType),
					new OracleParameter(":piecetype",productionData.PieceType),
					new OracleParameter(":isreworked",productionData.IsReworked),
					new OracleParameter(":nodetype",productionData.NodeType),
					new OracleParameter(":ispublicbody",productionData.IsPublicBody),
					new OracleParameter(":isrefire",productionData.IsReFire),
					new OracleParameter(":organizationid",productionData.OrganizationID),
					new OracleParameter(":goodsid",productionData.GoodsID),
					new OracleParameter(":goodscode",productionData.GoodsCode),
					new OracleParameter(":goodsname",productionData.GoodsName),
					new OracleParameter(":userid",productionData.UserID),
					new OracleParameter(":usercode",productionData.UserCode),
					new OracleParameter(":username",productionData.UserName),
					new OracleParameter(":kilnid",productionData.KilnID),
					new OracleParameter(":kilncode",productionData.KilnCode),
					new OracleParameter(":kilnname",productionData.KilnName),
					new OracleParameter(":kilncarid",productionData.KilnCarID),
					new OracleParameter(":kilncarcode",productionData.KilnCarCode),
					new OracleParameter(":kilncarname",productionData.KilnCarName),
					new OracleParameter(":kilncarbatchno",productionData.KilnCarBatchNo),
					new OracleParameter(":kilncarposition",productionData.KilnCarPosition),
					new OracleParameter(":reworkprocedureid",productionData.ReworkProcedureID),
					new OracleParameter(":reworkprocedurecode",productionData.ReworkProcedureCode),
					new OracleParameter(":reworkprocedurename",productionData.ReworkProcedureName),
					new OracleParameter(":remarks",productionData.Remarks),
					new OracleParameter(":accountdata", accountDate),
					new OracleParameter(":accountid", sUserInfo.AccountID),//---增加记帐套ID
					new OracleParameter(":GoodsLevelID",productionData.GoodsLevelID),
					new OracleParameter(":GoodsLevelTypeID",productionData.GoodsLevelTypeID),
					new OracleParameter(":createuserid",sUserInfo.UserID),
					new OracleParameter(":updateuserid",sUserInfo.UserID),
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
                    new OracleParameter(":specialRepairflag",SpecialRepairflag),
                    new OracleParameter(":logoid",logoid)
				};
            }
            // Concatenating with "" turns a null value into "" and any other value into its text,
            // so both null and empty strings are replaced by DBNull. For example, KilnCode "" and
            // a null logoid become NULL, while KilnID 0 stays 0.
            foreach (OracleParameter p in para)
            {
                if (String.IsNullOrEmpty("" + p.Value))
                {
                    p.Value = DBNull.Value; //空值处理
                }
            }

            // Runs inside the caller's transaction; nothing here commits it.
            int ret = oracleTrConn.ExecuteNonQuery(strSQL, para);
            // Set before the row-count check, so the out value is filled whether or not the insert
            // reports one row.
            OutSpecialRepairflag = SpecialRepairflag1;
            // Anything other than exactly one inserted row is treated as a failure.
            if (ret != 1)
            {
                // Uses the shared MSG_CMN_W001 template with the barcode and save labels, the same
                // message DeleteInProduction returns.
                return String.Format(Basics.BaseResources.Messages.MSG_CMN_W001, "条码", "保存");
            }

            // null signals success to the caller.
            return null;
        }


        /// <summary>
        /// 删除 在制品的数据
        /// </summary>
        /// <param name="oracleTrConn">传输参数</param>
        /// <param name="delInProductionEntity">删除的工序条码</param>
        /// <returns></returns>
        private static string DeleteInProduction(IDBTransaction oracleTrConn, InProductionEntity delInProductionEntity, bool FinishedProduct, SUserInfo sUserInfo)
        {
            // Barcode parameter for the delete, kept separate from the parameters of the copy
            // statement.
            OracleParameter[] para = new OracleParameter[]{
                new OracleParameter(":barcode", delInProductionEntity.BarCode)
                };

            // Accumulates rows from the copy and the delete, so a result of zero means neither
            // touched a row.
            int ret = 0;
            // When FinishedProduct is false, the in-production row is archived into
            // TP_PM_InProductionTrash before it is deleted. When it is true, the row is deleted
            // without a copy, so the union lookup in AddFinishCheckProductionData can no longer
            // find it.
            if (!FinishedProduct)
            {
                // CreateUserID and UpdateUserID are bound as Int32 inputs from the current user.
                // FlowProcedureID carries the entity's CompleteProcedureID.
                OracleParameter[] paranew = new OracleParameter[]{
					new OracleParameter(":CreateUserID",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input),
                    new OracleParameter(":UpdateUserID",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input),
                    new OracleParameter(":barcode", delInProductionEntity.BarCode),
                    new OracleParameter(":FlowProcedureID", delInProductionEntity.CompleteProcedureID)
                    };
                // Copies every tp_pm_inproduction row with this barcode into the trash table. Most
                // columns, including CreateTime, FlowProcedureTime and ProcedureTime, are carried
                // over as stored. The creating and updating user become the current user, and both
                // FlowProcedureID and ProcedureID are set from the one :FlowProcedureID value.
                string SQL2 = @"insert into TP_PM_InProductionTrash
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
                                        CreateTime,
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
                                        CreateTime,
                                        :CreateUserID,
                                        :UpdateUserID,
                                        SpecialRepairflag,
                                        :FlowProcedureID,
                                        FlowProcedureTime,
                                        :FlowProcedureID,
                                        ProcedureTime,
                                        ProductionDataID,
                                        logoid, ISREWORKFLAG, SEMICHECKID
                                        from TP_PM_InProduction
                                        where barcode=:barcode
                                    ";
                // ret now holds the number of rows copied, normally 0 or 1.
                ret = oracleTrConn.ExecuteNonQuery(SQL2, paranew);
            }

            // Deletes every in-production row for the barcode; this runs in both the finished and
            // unfinished cases.
            string SQL = "delete tp_pm_inproduction where barcode = :barcode";
            // Example: an unfinished product copies 1 and deletes 1, giving 2; a finished product
            // gives 0 + 1 = 1; a barcode with no in-production row gives 0.
            ret = ret + oracleTrConn.ExecuteNonQuery(SQL, para);
            // Zero means no in-production row existed for the barcode. Because both statements
            // share the same barcode filter inside one transaction, the copy cannot add rows when
            // the delete finds none.
            if (ret == 0)
            {
                // Returns the same template message as a failed insert in
                // AddFinishCheckProductionData.
                return String.Format(Basics.BaseResources.Messages.MSG_CMN_W001, "条码", "保存");
            }

            // null signals success; committing the copy and delete is left to the caller's
            // transaction.
            return null;
        }


    }
}
