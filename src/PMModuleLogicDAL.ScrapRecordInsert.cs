/*
 * Records one scrapped product in tp_pm_scrapproduct. Its production, grouting, kiln and
 * flow-procedure details are copied from the product's in-production row, found by barcode, and
 * the caller supplies the scrap, audit and user values. The single method builds an INSERT ...
 * SELECT and runs it on the caller's transaction wrapper. When no in-production row matched, it
 * runs the same statement shape against the in-production trash table with the same parameters.
 * IsQualityStatistics decides whether the production-data ID comes from the source row or from the
 * entity, and the SQL text and parameter list are chosen together from it. The method neither
 * commits nor rolls back, and it returns null on every path.
 */
using System;
using System.Linq;
using System.Data;
using Oracle.DataAccess.Client;

using Brisalin.LANLEVO.PRD.Service.CommonModuleLogic;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using WCFDataModels = Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;


namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    /// <summary>
    /// 车间生产模块逻辑层数据库类
    /// </summary>
    public partial class PMModuleLogicDAL
    {
        /// <summary>
        /// Inserts the scrap record for scrapProduct.BarCode through oracleTrConn. Because the
        /// insert is an INSERT ... SELECT, the descriptive columns are read from the database row
        /// at execution time rather than taken from the entity.
        /// </summary>
        private static string AddScrapProduct(IDBTransaction oracleTrConn, ScrapProductEntity scrapProduct, SUserInfo sUserInfo)
        {
            // The column list and the select list must keep the same order and count. auditdate is
            // set to the database's sysdate rather than a parameter, and accountid, grouting,
            // kiln, logo and special-repair values are copied from InProduction.
            string sql = "insert into tp_pm_scrapproduct (scrapproductid,barcode, productionlineid, productionlinecode, productionlinename, goodsid, goodscode, goodsname, groutingdailyid, groutingdailydetailid, " +
               "groutingdate, groutinglineid, groutinglinecode, groutinglinename, gmouldtypeid, groutinglinedetailid, groutingmouldcode, mouldcode, scrapdate, rreason, remarks, " +
               "auditstatus, auditor, auditdate, accountdate, accountid, createuserid, updateuserid, respontype,GoodsLevelID,GoodsLevelTypeID, auditopinion, GroutingUserID, GroutingUserCode, GroutingNum, IsPublicBody, IsReFire, " +
               "kilnid, kilncode, kilnname, kilncarid, kilncarcode, kilncarname, kilncarbatchno, kilncarposition, specialRepairflag, logoid, ProductionDataID, " +
               " ProcedureID,  ProcedureCode,  ProcedureName,  ScrapType ) select :scrapproductid,barcode, InProduction.productionlineid, InProduction.productionlinecode, InProduction.productionlinename, InProduction.goodsid, InProduction.goodscode, InProduction.goodsname, InProduction.groutingdailyid, InProduction.groutingdailydetailid, " +
               "InProduction.groutingdate, InProduction.groutinglineid, InProduction.groutinglinecode, InProduction.groutinglinename, InProduction.gmouldtypeid, InProduction.groutinglinedetailid, InProduction.groutingmouldcode, InProduction.mouldcode, :scrapdate, :rreason, :remarks, " +
               ":auditstatus, :auditor, sysdate, :accountdate, InProduction.accountid, :createuserid, :updateuserid, :respontype,:GoodsLevelID,:GoodsLevelTypeID, :auditopinion, InProduction.GroutingUserID, InProduction.GroutingUserCode, InProduction.GroutingNum, InProduction.IsPublicBody, InProduction.IsReFire, " +
               "InProduction.kilnid, InProduction.kilncode, InProduction.kilnname, InProduction.kilncarid, InProduction.kilncarcode, InProduction.kilncarname, InProduction.kilncarbatchno, InProduction.kilncarposition, InProduction.specialRepairflag, InProduction.logoid,";
            // A null IsQualityStatistics copies ProductionDataID from the in-production row. Any
            // non-null value, whatever it holds, binds scrapProduct.ProductionDataID instead.
            if (scrapProduct.IsQualityStatistics == null)
            {
                // This branch adds no placeholder, so it pairs with the shorter parameter array
                // below.
                sql += " InProduction.ProductionDataID,";
            }
            else
            {
                // This branch adds a placeholder, so it pairs with the parameter array that
                // carries ProductionDataID.
                sql += " :ProductionDataID,";
            }
            
            // The left join keeps the insert going when FlowProcedureID matches no procedure; the
            // procedure ID, code and name are then stored as null. Each in-production row with the
            // barcode yields one inserted row, and no match yields zero.
            sql +=      " TP_PC_Procedure.ProcedureID,  TP_PC_Procedure.ProcedureCode,  TP_PC_Procedure.ProcedureName,  :ScrapType from TP_PM_InProduction InProduction left join " +
                       "  TP_PC_Procedure on InProduction.FlowProcedureID=TP_PC_Procedure.ProcedureID where InProduction.barcode = :barcode";
            // Both arrays share the same fifteen parameters and differ only in the trailing
            // ProductionDataID. The array must be chosen by the same test that shaped the SQL
            // above.
            OracleParameter[] parameters = null;
            // Same null test as the SQL branch, so the extra parameter is present exactly when the
            // :ProductionDataID placeholder is.
            if (scrapProduct.IsQualityStatistics == null)
            {
                 // Fifteen parameters for the source-row case. createuserid and updateuserid both
                 // take sUserInfo.UserID, so a new scrap row starts with the same creator and last
                 // updater.
                 parameters = new OracleParameter[]{ 
                                                       new OracleParameter(":scrapproductid", OracleDbType.Int32, scrapProduct.ScrapProductID, ParameterDirection.Input),
                                                       new OracleParameter(":scrapdate", OracleDbType.Date, scrapProduct.ScrapDate, ParameterDirection.Input),
                                                       new OracleParameter(":rreason", OracleDbType.Varchar2, scrapProduct.Rreason, ParameterDirection.Input),
                                                       new OracleParameter(":remarks", OracleDbType.Varchar2, scrapProduct.Remarks, ParameterDirection.Input),
                                                       new OracleParameter(":auditstatus", OracleDbType.Int32, scrapProduct.AuditStatus, ParameterDirection.Input),
                                                       new OracleParameter(":auditor", OracleDbType.Int32, scrapProduct.Auditor, ParameterDirection.Input),
                                                       new OracleParameter(":accountdate", OracleDbType.Date, scrapProduct.AccountDate, ParameterDirection.Input),
                                                       new OracleParameter(":createuserid", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                                                       new OracleParameter(":updateuserid", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                                                       new OracleParameter(":respontype", OracleDbType.Varchar2, scrapProduct.ResponType, ParameterDirection.Input),
                                                       new OracleParameter(":auditopinion", OracleDbType.Varchar2, scrapProduct.AuditOpinion, ParameterDirection.Input),
                                                       new OracleParameter(":barcode", OracleDbType.Varchar2, scrapProduct.BarCode, ParameterDirection.Input),
                                                       new OracleParameter(":GoodsLevelID", OracleDbType.Int32, scrapProduct.GoodsLevelID, ParameterDirection.Input),
                                                       new OracleParameter(":GoodsLevelTypeID", OracleDbType.Int32, scrapProduct.GoodsLevelTypeID, ParameterDirection.Input),
                                                       new OracleParameter(":ScrapType", OracleDbType.Int32, scrapProduct.ScrapType, ParameterDirection.Input)
                                                   };
            }
            else
            {
                // Sixteen parameters: the fifteen above plus ProductionDataID taken from the
                // entity for the quality-statistics case.
                parameters = new OracleParameter[]{ 
                                                       new OracleParameter(":scrapproductid", OracleDbType.Int32, scrapProduct.ScrapProductID, ParameterDirection.Input),
                                                       new OracleParameter(":scrapdate", OracleDbType.Date, scrapProduct.ScrapDate, ParameterDirection.Input),
                                                       new OracleParameter(":rreason", OracleDbType.Varchar2, scrapProduct.Rreason, ParameterDirection.Input),
                                                       new OracleParameter(":remarks", OracleDbType.Varchar2, scrapProduct.Remarks, ParameterDirection.Input),
                                                       new OracleParameter(":auditstatus", OracleDbType.Int32, scrapProduct.AuditStatus, ParameterDirection.Input),
                                                       new OracleParameter(":auditor", OracleDbType.Int32, scrapProduct.Auditor, ParameterDirection.Input),
                                                       new OracleParameter(":accountdate", OracleDbType.Date, scrapProduct.AccountDate, ParameterDirection.Input),
                                                       new OracleParameter(":createuserid", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                                                       new OracleParameter(":updateuserid", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                                                       new OracleParameter(":respontype", OracleDbType.Varchar2, scrapProduct.ResponType, ParameterDirection.Input),
                                                       new OracleParameter(":auditopinion", OracleDbType.Varchar2, scrapProduct.AuditOpinion, ParameterDirection.Input),
                                                       new OracleParameter(":barcode", OracleDbType.Varchar2, scrapProduct.BarCode, ParameterDirection.Input),
                                                       new OracleParameter(":GoodsLevelID", OracleDbType.Int32, scrapProduct.GoodsLevelID, ParameterDirection.Input),
                                                       new OracleParameter(":GoodsLevelTypeID", OracleDbType.Int32, scrapProduct.GoodsLevelTypeID, ParameterDirection.Input),
                                                       new OracleParameter(":ScrapType", OracleDbType.Int32, scrapProduct.ScrapType, ParameterDirection.Input),
                                                       new OracleParameter(":ProductionDataID", OracleDbType.Int32, scrapProduct.ProductionDataID, ParameterDirection.Input)
                                                   };
            }
            
            // The returned row count is how the method detects whether TP_PM_InProduction held the
            // barcode; zero means nothing was inserted.
            int count = oracleTrConn.ExecuteNonQuery(sql, parameters); ;
            // This runs only when the first insert wrote nothing. A barcode present in both tables
            // is therefore scrapped from the in-production row alone, never twice.
            if (count == 0)
            {
                 //如果在生产数据表找不到，那么就在回收站找
                 sql = "insert into tp_pm_scrapproduct (scrapproductid,barcode, productionlineid, productionlinecode, productionlinename, goodsid, goodscode, goodsname, groutingdailyid, groutingdailydetailid, " +
               "groutingdate, groutinglineid, groutinglinecode, groutinglinename, gmouldtypeid, groutinglinedetailid, groutingmouldcode, mouldcode, scrapdate, rreason, remarks, " +
               "auditstatus, auditor, auditdate, accountdate, accountid, createuserid, updateuserid, respontype,GoodsLevelID,GoodsLevelTypeID, auditopinion, GroutingUserID, GroutingUserCode, GroutingNum, IsPublicBody, IsReFire, " +
               "kilnid, kilncode, kilnname, kilncarid, kilncarcode, kilncarname, kilncarbatchno, kilncarposition, specialRepairflag, logoid, ProductionDataID, " +
                 "ProcedureID,  ProcedureCode,  ProcedureName,  ScrapType ) select :scrapproductid,trash.barcode, trash.productionlineid, trash.productionlinecode, trash.productionlinename, trash.goodsid, trash.goodscode, trash.goodsname, trash.groutingdailyid, trash.groutingdailydetailid, " +
               "trash.groutingdate, trash.groutinglineid, trash.groutinglinecode, trash.groutinglinename, trash.gmouldtypeid, trash.groutinglinedetailid, trash.groutingmouldcode, trash.mouldcode, :scrapdate, :rreason, :remarks, " +
               ":auditstatus, :auditor, sysdate, :accountdate, trash.accountid, :createuserid, :updateuserid, :respontype,:GoodsLevelID,:GoodsLevelTypeID, :auditopinion, trash.GroutingUserID, trash.GroutingUserCode, trash.GroutingNum, trash.IsPublicBody, trash.IsReFire, " +
               "trash.kilnid, trash.kilncode, trash.kilnname, trash.kilncarid, trash.kilncarcode, trash.kilncarname, trash.kilncarbatchno, trash.kilncarposition, trash.specialRepairflag, trash.logoid,";
                 
                     // Repeats the IsQualityStatistics choice from the first statement. That keeps
                     // the parameters array built above matching this SQL's placeholders, so it
                     // can be reused unchanged.
                     if (scrapProduct.IsQualityStatistics == null)
            {
                // In the fallback, the production-data ID comes from the trash row instead of the
                // in-production row.
                sql += " trash.ProductionDataID,";
            }
            else
            {
                // Same placeholder as the first statement, bound from the entity's
                // ProductionDataID.
                sql += " :ProductionDataID,";
            }
                 // Apart from reading trash instead of InProduction, this tail matches the first
                 // statement, including the left join to TP_PC_Procedure on the trash row's
                 // FlowProcedureID.
                 sql +=  " TP_PC_Procedure.ProcedureID,  TP_PC_Procedure.ProcedureCode,  TP_PC_Procedure.ProcedureName,  :ScrapType  from TP_PM_InProductionTrash trash left join " +
                       " TP_PC_Procedure on trash.FlowProcedureID=TP_PC_Procedure.ProcedureID where trash.barcode = :barcode";

                // The count from this second insert is not checked. A barcode found in neither
                // table inserts no row, and the method still returns normally.
                count = oracleTrConn.ExecuteNonQuery(sql, parameters); ;
            }
            // Null is returned whether a row came from production, from trash, or from neither, so
            // callers cannot learn the outcome from the return value.
            return null;
        }
    }
}
