/*
 * Records one production step for a barcode by inserting a row into tp_pm_productiondataIn, inside
 * a transaction the caller owns. It first looks up the barcode's casting data, from the casting
 * detail for node type 1 and from the in-production record otherwise, and copies it into locals.
 * It may mark the piece as re-fired and, when isSendBody is set, stamps delivery fields on the
 * casting detail row. For model types other than Body, Glaze, Size_A and Size_S it copies kiln car
 * data onto productionData. It then inserts the row, turning empty values into database NULLs, and
 * returns null on success or a warning text when the insert does not affect exactly one row.
 */
using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using System;
using Oracle.DataAccess.Client;
using System.Data;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogicDAL
    {
        /// <summary>
        /// 增加成型生产数据
        /// </summary>
        /// <param name="oracleTrConn">数据库事务</param>
        /// <param name="accountDate">会计日期</param>
        /// <param name="productionData">生产数据</param>
        /// <param name="sUserInfo">当前登录用户信息</param>
        /// <returns></returns>
        private static string AddProductionData(IDBTransaction oracleTrConn, DateTime accountDate, ProductionDataEntity productionData, SUserInfo sUserInfo, out string OutSpecialRepairflag, bool isSendBody = false)
        {
            #region 防止数据未传递到合格库
            // Reused for two statements: first the barcode lookup, then, only when isSendBody is
            // set, the delivery update.
            string strSql = "";
            // Stays empty when the lookup finds no row, so the caller then receives an empty flag
            // rather than "0".
            string specialRepairflagString = "";
            // Node type 1 reads the piece straight from the casting detail and its header, with
            // IsReFire fixed at 0. Every other node reads the in-production record joined to the
            // casting detail, which also yields logoid. Both queries yield ClassesSettingID.
            if (productionData.NodeType == 1)
            {
                // Each subquery matches the detail row's GroutingDailyID to its header and returns
                // one value per detail row. If several detail rows share the barcode, only the
                // first returned row is used below.
                strSql = @"select TP_PM_GroutingDailyDetail.GroutingDate,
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
                                                   TP_PM_GroutingDailyDetail.ClassesSettingID,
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
                // The inner join drops in-production rows that have no matching casting detail, so
                // such a barcode yields no row and every casting field keeps the defaults set
                // below.
                strSql = @"select 
                            ip.GroutingDate,
                                                                   ip.GroutingUserID,
                                                                    ip.GroutingUserCode,
                                                                    ip.GroutingNum,
                                                                    ip.GroutingMouldCode,
                                                                    ip.MouldCode,
                                                                    ip.GroutingDailyID,
                                                                    ip.GroutingDailyDetailID,
                                                                    ip.GroutingLineID,
                                                                    ip.GroutingLineCode,
                                                                    ip.GroutingLineName,
                                                                    ip.GMouldTypeID,
                                                                    ip.CanManyTimes,
                                                                   ip.GroutingLineDetailID,
                                                                    ip.SpecialRepairflag,
                                                                    ip.IsReFire,
                                                                    ip.logoid,
                            gdd.ClassesSettingID
                             from tp_pm_inproduction ip inner join TP_PM_GroutingDailyDetail gdd on ip.GroutingDailyDetailID=gdd.GroutingDailyDetailID
                            where ip.barcode=:barcode
                            ";
            }
            OracleParameter[] parameters2 = new OracleParameter[] { 
			    new OracleParameter(":barcode",productionData.Barcode)};

            // Runs on the caller's transaction, so it sees rows written earlier in that same
            // transaction.
            DataSet ds = oracleTrConn.GetSqlResultToDs(strSql, parameters2);
            // These defaults are what gets inserted when no row is found. The date stays
            // DateTime.MinValue and the nullable ints stay 0, not null, so they are stored as
            // values. The empty strings become NULL through the loop before the insert.
            DateTime GroutingDate = new DateTime();
            int? GroutingUserID = 0;
            int? GroutingNum = 0;
            int? GroutingDailyID = 0;
            int? GroutingDailyDetailID = 0;
            int? GroutingLineID = 0;
            int? GMouldTypeID = 0;
            int? CanManyTimes = 0;
            int? GroutingLineDetailID = 0;
            int? SpecialRepairflag = 0;
            string GroutingUserCode = "";
            string GroutingMouldCode = "";
            string MouldCode = "";
            string GroutingLineCode = "";
            string GroutingLineName = "";
            int isRefire = 0;
            // Left null unless the in-production query supplies a value, so node type 1 always
            // inserts a NULL LogoID.
            int? logoID = null;
            // Only the first row is read. ds.Tables[0] assumes the helper returns at least one
            // table whenever ds is not null.
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                // Convert.ToInt32 and Convert.ToDateTime throw on a DBNull value, so a NULL in any
                // of these columns ends the method before the insert.
                GroutingDate = Convert.ToDateTime(ds.Tables[0].Rows[0]["GroutingDate"]);
                GroutingUserID = Convert.ToInt32(ds.Tables[0].Rows[0]["GroutingUserID"]);
                GroutingUserCode = ds.Tables[0].Rows[0]["GroutingUserCode"].ToString();
                GroutingNum = Convert.ToInt32(ds.Tables[0].Rows[0]["GroutingNum"]);
                GroutingMouldCode = ds.Tables[0].Rows[0]["GroutingMouldCode"].ToString();
                MouldCode = ds.Tables[0].Rows[0]["MouldCode"].ToString();
                GroutingDailyID = Convert.ToInt32(ds.Tables[0].Rows[0]["GroutingDailyID"]);
                GroutingDailyDetailID = Convert.ToInt32(ds.Tables[0].Rows[0]["GroutingDailyDetailID"]);
                GroutingLineID = Convert.ToInt32(ds.Tables[0].Rows[0]["GroutingLineID"]);
                GroutingLineCode = ds.Tables[0].Rows[0]["GroutingLineCode"].ToString();
                GroutingLineName = ds.Tables[0].Rows[0]["GroutingLineName"].ToString();
                GMouldTypeID = Convert.ToInt32(ds.Tables[0].Rows[0]["GMouldTypeID"]);
                CanManyTimes = Convert.ToInt32(ds.Tables[0].Rows[0]["CanManyTimes"]);
                GroutingLineDetailID = Convert.ToInt32(ds.Tables[0].Rows[0]["GroutingLineDetailID"]);
                SpecialRepairflag = Convert.ToInt32(ds.Tables[0].Rows[0]["SpecialRepairflag"]);
                isRefire = Convert.ToInt32(ds.Tables[0].Rows[0]["IsReFire"]);
                // Only a positive stored value overrides the caller's IsReFire and sets DefectFlag
                // to 2. A zero leaves both as passed in, which is always the case for node type 1
                // because its query returns 0.
                if (isRefire > 0)
                {
                    productionData.IsReFire = isRefire;
                    productionData.DefectFlag = 2;
                }
                // The node type 1 query has no logo column, hence the Contains check. DBNull
                // converts to an empty string, so the second test skips a NULL logo.
                if (ds.Tables[0].Columns.Contains("logoID") && ds.Tables[0].Rows[0]["logoID"].ToString() != "")
                {
                    logoID = Convert.ToInt32(ds.Tables[0].Rows[0]["logoID"]);
                }
                // Delivery stamping only happens in the branch where a casting row was found. For
                // an unknown barcode nothing is updated, and the insert still runs.
                if (isSendBody)
                {
                    // A caller-supplied ClassesSettingID survives only for a public body that
                    // already has one. For example, IsPublicBody 1 with ClassesSettingID 5 keeps
                    // 5, while IsPublicBody 0 with 5 is replaced by the casting detail's value.
                    if (productionData.IsPublicBody.ToString() != "1" || productionData.ClassesSettingID == null)
                        productionData.ClassesSettingID = Convert.ToInt32(ds.Tables[0].Rows[0]["ClassesSettingID"]);
                    // DELIVERTIME uses the database clock (sysdate), not the application server's
                    // time. The row is matched by the detail ID just read, not by barcode.
                    strSql = @"update TP_PM_GroutingDailyDetail set ispublicbody=:ispublicbody, DELIVERFLAG=1,DELIVERTIME=sysdate,deliveruserid=:deliveruserid,deliverusercode=:deliverusercode where GroutingDailyDetailID=:groutingdailydetailid";
                    OracleParameter[] parameters3 = new OracleParameter[] { 
			            new OracleParameter(":deliveruserid",productionData.UserID),
                        new OracleParameter(":deliverusercode",productionData.UserCode),
                        new OracleParameter(":ispublicbody",productionData.IsPublicBody),
                        new OracleParameter(":groutingdailydetailid",GroutingDailyDetailID)
                    };
                    // The affected row count is not checked here, so an update that matches
                    // nothing passes silently.
                    oracleTrConn.ExecuteNonQuery(strSql, parameters3);
                }
                // Exposed only after the insert below, through OutSpecialRepairflag. A missing row
                // leaves the string empty.
                specialRepairflagString = SpecialRepairflag.ToString();
            }
            #endregion
            // Kiln data is fetched for every model type except these four, and it overwrites the
            // caller's kiln fields on productionData.
            if (productionData.ModelType != (int)E_ModelType.Body
                && productionData.ModelType != (int)E_ModelType.Glaze
                && productionData.ModelType != (int)E_ModelType.Size_A
                && productionData.ModelType != (int)E_ModelType.Size_S)
            {
                // When a data set comes back, its first row is read directly, so it must contain
                // at least one row.
                DataSet ksMainDs = GetKilnCarInfo(oracleTrConn, productionData.Barcode, sUserInfo);
                if (ksMainDs != null)
                {
                    // An empty KilnID, which includes a NULL, means the piece has no kiln car. All
                    // kiln fields then keep the values the caller passed in.
                    if (ksMainDs.Tables[0].Rows[0]["KilnID"].ToString() != "")
                    {
                        productionData.KilnID = Convert.ToInt32(ksMainDs.Tables[0].Rows[0]["KilnID"]);
                        productionData.KilnCode = ksMainDs.Tables[0].Rows[0]["KilnCode"].ToString();
                        productionData.KilnName = ksMainDs.Tables[0].Rows[0]["KilnName"].ToString();
                        productionData.KilnCarID = Convert.ToInt32(ksMainDs.Tables[0].Rows[0]["KilnCarID"]);
                        productionData.KilnCarCode = ksMainDs.Tables[0].Rows[0]["KilnCarCode"].ToString();
                        productionData.KilnCarName = ksMainDs.Tables[0].Rows[0]["KilnCarName"].ToString();
                        productionData.KilnCarBatchNo = ksMainDs.Tables[0].Rows[0]["KilnCarBatchNo"].ToString();
                        productionData.KilnCarPosition = Convert.ToInt32(ksMainDs.Tables[0].Rows[0]["KilnCarPosition"]);
                    }
                }
            }
            // Columns and placeholders correspond by position. The account date placeholder is
            // named :accountdata, and the parameter below uses that same name, so renaming one
            // requires renaming the other.
            string sqlStr = "insert into tp_pm_productiondataIn (productiondataid, barcode, centralizedbatchno, productionlineid, productionlinecode, productionlinename, procedureid, procedurecode, procedurename, proceduremodel, modeltype, piecetype, isreworked, nodetype, ispublicbody, isrefire, organizationid, goodsid, goodscode, goodsname, userid, usercode, username, kilnid, kilncode, kilnname, kilncarid, kilncarcode, kilncarname, kilncarbatchno, kilncarposition, reworkprocedureid, reworkprocedurecode, reworkprocedurename, remarks, accountdate, accountid, GoodsLevelID, GoodsLevelTypeID, createuserid, updateuserid, GroutingDate, GroutingUserID, GroutingUserCode, GroutingNum, GroutingMouldCode, MouldCode,GroutingDailyID,GroutingDailyDetailID,GroutingLineID, GroutingLineCode,GroutingLineName,GMouldTypeID,CanManyTimes,GroutingLineDetailID,SpecialRepairflag,ClassesSettingID,LogoID) values (:productiondataid, :barcode, :centralizedbatchno, :productionlineid, :productionlinecode, :productionlinename, :procedureid, :procedurecode, :procedurename, :proceduremodel, :modeltype, :piecetype, :isreworked, :nodetype, :ispublicbody, :isrefire, :organizationid, :goodsid, :goodscode, :goodsname, :userid, :usercode, :username, :kilnid, :kilncode, :kilnname, :kilncarid, :kilncarcode, :kilncarname, :kilncarbatchno, :kilncarposition, :reworkprocedureid, :reworkprocedurecode, :reworkprocedurename, :remarks, :accountdata, :accountid, :GoodsLevelID, :GoodsLevelTypeID, :createuserid, :updateuserid, :groutingdate, :groutinguserid, :groutingusercode, :groutingnum, :groutingmouldcode, :mouldcode,:groutingdailyid,:groutingdailydetailid,:groutinglineid, :groutinglinecode,:groutinglinename,:gmouldtypeid,:canmanytimes,:groutinglinedetailid,:specialRepairflag,:classesSettingID,:logoID)";

            // Every placeholder in the insert needs a parameter here with the same name.
            // ClassesSettingID and the kiln fields read productionData after the changes made
            // above.
            OracleParameter[] productionDataParams = new OracleParameter[] {
                new OracleParameter(":classesSettingID",productionData.ClassesSettingID),
			    new OracleParameter(":productiondataid",productionData.ProductionDataID),
			    new OracleParameter(":barcode",productionData.Barcode),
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
			    new OracleParameter(":accountdata",accountDate),
			    new OracleParameter(":accountid",sUserInfo.AccountID),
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
                new OracleParameter(":logoID",logoID)
            };
            // Appending an empty string turns a null value into "", so both null and empty strings
            // become DBNull. Zero numbers and DateTime.MinValue have non-empty text and are stored
            // as they are; for example, GroutingNum 0 is inserted as 0, while GroutingUserCode ""
            // becomes NULL.
            foreach (OracleParameter terms in productionDataParams)
            {
                if (string.IsNullOrEmpty(terms.Value + ""))
                {
                    terms.Value = DBNull.Value;
                }
            }

            // A return of 1 means the single row was inserted. Key or constraint errors surface as
            // exceptions from the helper instead of a count.
            int reVal = oracleTrConn.ExecuteNonQuery(sqlStr, productionDataParams);
            // Assigned after the insert and before either return, so the out value is set whenever
            // the method returns normally. It stays unassigned if an exception is thrown.
            OutSpecialRepairflag = specialRepairflagString;
            // Nothing is rolled back here. The delivery update and any earlier work stay pending
            // in the caller's transaction, so the caller decides whether to commit after a
            // non-null result.
            if (reVal != 1)
            {
                // The shared warning template is filled with "条码" (barcode) and "保存" (save).
                return string.Format(Brisalin.LANLEVO.PRD.Basics.BaseResources.Messages.MSG_CMN_W001, "条码", "保存");
            }
            // Null is the success signal; callers treat any non-null string as a message to show.
            return null;
        }
    }
}
