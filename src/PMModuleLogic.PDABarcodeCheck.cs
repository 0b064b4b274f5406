/*
 * Checks a barcode scanned on a PDA against a production procedure and returns a DataSet holding
 * one result row. The barcode is first converted by GetConvertBarCode, and an empty result gives
 * an "invalid barcode" row with status 0. Otherwise the stored procedure PRO_PM_CheckBarcode fills
 * the error text and goods fields through output parameters, and a status output of "1" calls
 * AddBarCodeMissing, whose return becomes the goods status. When that status output reads "null",
 * the procedure's NodeType decides whether grouting details come from the grouting daily detail
 * table or the in-production table. One connection serves every call and is closed in finally.
 */
using System;
using System.Data;
using System.Linq;
using static Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Basics.Library;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Oracle.DataAccess.Client;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogic
    {
        /// <summary>
        /// PDA检查条码
        /// </summary>
        /// <param name="barcode"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static DataSet CheckBarcodePDA(Int32 procedureID, string barcode, SUserInfo sUserInfo)
        {
            // The connection is created outside the try block so that finally can see it. If
            // creating it throws, the finally block never runs and nothing is closed.
            IDBConnection dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                // Every helper and query below receives this same connection and expects it to be
                // open already.
                dbConn.Open();
                DataTable dtBarCodeResult = CreateBarCodeResultTable();
                DataSet dsBarCodeResult = new DataSet();
                // This one row gathers every result. It is added to the table only at the early
                // return or just before the final return, so the DataSet never holds more than one
                // row.
                DataRow drBarCodeResult = dtBarCodeResult.NewRow();

                //转化Barcode
                string sConvertBarCode = GetConvertBarCode(dbConn, barcode, procedureID, sUserInfo);
                // An empty converted barcode is taken as invalid. The early return still passes
                // through finally, so the connection is closed.
                if (sConvertBarCode == string.Empty)
                {
                    //设置错误信息
                    drBarCodeResult[BarCodeResultTableColumns.ErrorMsg.ToString()] = "无效条码";
                    //实物状态
                    drBarCodeResult[BarCodeResultTableColumns.ActualGoodsStatus.ToString()] = 0;
                    dtBarCodeResult.Rows.Add(drBarCodeResult);
                    dsBarCodeResult.Tables.Add(dtBarCodeResult);
                    return dsBarCodeResult;
                }
                else
                {
                    drBarCodeResult[BarCodeResultTableColumns.ConvertBarCode.ToString()] = sConvertBarCode;
                    // From here on, the stored procedure and every query use the converted
                    // barcode, not the scanned one.
                    barcode = sConvertBarCode;
                    //组织参数列表
                    OracleParameter[] oraParams ={
                                                     new OracleParameter("in_procedureid", OracleDbType.Int32, procedureID,            ParameterDirection.Input),
                                                     new OracleParameter("in_barcode",     OracleDbType.NVarchar2, barcode,                ParameterDirection.Input),
                                                     new OracleParameter("out_errMsg",     OracleDbType.NVarchar2, 2000,                   null,  ParameterDirection.Output),
                                                     new OracleParameter("out_goodsID",    OracleDbType.Int32,                            ParameterDirection.Output),
                                                     new OracleParameter("out_goodsCode",  OracleDbType.NVarchar2, 50,                     null,  ParameterDirection.Output),
                                                     new OracleParameter("out_goodsName",  OracleDbType.NVarchar2, 50,                     null,  ParameterDirection.Output),
                                                     new OracleParameter("out_groutingUserCode",  OracleDbType.NVarchar2, 50,                  null,  ParameterDirection.Output),
                                                     new OracleParameter("out_errMsg_Status",  OracleDbType.Varchar2, 50,                  "",  ParameterDirection.Output)
									           };

                    //调用存储过程
                    dbConn.ExecStoredProcedure("PRO_PM_CheckBarcode", oraParams);

                    // The array positions are fixed: 2 holds the error text, 3 the goods ID, 4 the
                    // goods code, 5 the goods name, 6 the grouting user code and 7 the status. An
                    // output whose text is "null" is treated as having no value. The literal
                    // two-character sequences \n and \r in the message are replaced with real
                    // line-break characters.
                    drBarCodeResult[BarCodeResultTableColumns.ErrorMsg.ToString()] = oraParams[2].Value.ToString() == "null" ? "" : oraParams[2].Value.ToString().Replace("\\n\\r", "\n\r");
                    // Stays 0 unless the status output is "1", and this value becomes
                    // ActualGoodsStatus.
                    int nIsCheckSucess = 0;
                    // When the status is "1", AddBarCodeMissing runs on the same connection with
                    // the converted barcode, and its integer return is stored as the goods status.
                    if (oraParams[7].Value != null && oraParams[7].Value.ToString() == "1")
                    {
                        nIsCheckSucess = AddBarCodeMissing(dbConn, barcode, procedureID, sUserInfo);
                    }
                    drBarCodeResult[BarCodeResultTableColumns.GoodsID.ToString()] = oraParams[3].Value.ToString() == "null" ? 0 : oraParams[3].Value;
                    drBarCodeResult[BarCodeResultTableColumns.GoodsCode.ToString()] = oraParams[4].Value.ToString() == "null" ? "" : oraParams[4].Value;
                    drBarCodeResult[BarCodeResultTableColumns.GoodsName.ToString()] = oraParams[5].Value.ToString() == "null" ? "" : oraParams[5].Value;
                    drBarCodeResult[BarCodeResultTableColumns.UserCode.ToString()] = oraParams[6].Value.ToString() == "null" ? 0 : oraParams[6].Value;
                    //实物状态
                    drBarCodeResult[BarCodeResultTableColumns.ActualGoodsStatus.ToString()] = nIsCheckSucess;

                    //增加上料口时获取坯体的中注、模号、坯别
                    if (oraParams[7].Value.ToString() == "null")
                    {
                        //获取工序类型 1开始 2继续
                        int nNodeType = 0;
                        // This code runs only when the status output reads "null". Any other
                        // status, including "1", leaves the grouting columns unset.
                        string sqlNodeType = @"select NodeType from tp_pc_procedure where procedureid=:procedureid";
                        // Reusing oraParams is fine here, because every output value has already
                        // been copied into the row.
                        oraParams = new OracleParameter[]{new OracleParameter(":procedureid",procedureID)};
                        DataSet dsnodetype = dbConn.GetSqlResultToDs(sqlNodeType, oraParams);
                        // If the procedure has no row, the grouting columns keep their earlier
                        // values. The check reads Tables[0], so it assumes the DataSet holds at
                        // least one table.
                        if(dsnodetype!=null && dsnodetype.Tables[0].Rows.Count>0)
                        {
                            string sqlGrt = "";
                            // Per the existing comment, 1 means start and 2 means continue. Any
                            // other stored value also falls into the in-production branch below.
                            nNodeType = Convert.ToInt32(dsnodetype.Tables[0].Rows[0]["NodeType"]);
                            // Example: if NodeType is 1 and IsNodeBegin returns 0 for this
                            // barcode, nNodeType becomes 2, and the details are read from
                            // TP_PM_InProduction instead of the grouting daily detail table.
                            if(nNodeType==1)
                            {
                                //由于台墙工序类型设置问题，如果工序类型是1开始 则判断是否有开始记录，如果没开始记录视为2继续
                                if (PMModuleLogicDAL.IsNodeBegin(dbConn, barcode) == 0)
                                {
                                    nNodeType = 2;//如果不是开始，是继续
                                }
                                //nNodeType==1时，是进行开始上料读取模号班组人员的字段；为2时继续上料
                            }

                            // The start branch reads from the grouting daily detail table. Here
                            // ispublicbody comes back from the query as 0, and ispublicbodyTrach
                            // and isrefire are set to "0". GOODSMODELforCheck and PlateLimitNum
                            // are not set in this branch.
                            if (nNodeType==1)
                            {
                                sqlGrt = @"select 
                                    TP_PM_GroutingDailyDetail.UserCode as GroutingUserCode,
                                    tp_pm_groutingdailydetail.groutingcount as GroutingNum,
                                    tp_pm_groutingdailydetail.GroutingMouldCode as MouldCode,
                                    0 as ispublicbody,
                                    tp_pm_groutingdailydetail.Groutingdate,
                                    tp_pm_groutingdailydetail.SpecialRepairFlag,
                                    tp_mst_logo.logoid,
                                    tp_mst_logo.logocode,
                                    tp_mst_logo.logoname
                                    from tp_pm_groutingdailydetail
                                    left join tp_mst_logo
                                    on tp_pm_groutingdailydetail.logoid=tp_mst_logo.logoid
                                    where tp_pm_groutingdailydetail.BarCode=:barcode";
                                oraParams = new OracleParameter[]{new OracleParameter(":barcode",barcode)};
                                DataSet dsGrt= dbConn.GetSqlResultToDs(sqlGrt, oraParams);
                                // Only the first matching row is used. If nothing matches,
                                // UserCode keeps the value taken from out_groutingUserCode.
                                if (dsGrt != null && dsGrt.Tables[0].Rows.Count > 0)
                                {
                                    // This overwrites the UserCode already written from the stored
                                    // procedure output, so for a matched barcode the grouting
                                    // detail table wins.
                                    drBarCodeResult[BarCodeResultTableColumns.UserCode.ToString()] = dsGrt.Tables[0].Rows[0]["GroutingUserCode"].ToString();
                                    drBarCodeResult[BarCodeResultTableColumns.Num.ToString()] = dsGrt.Tables[0].Rows[0]["GroutingNum"].ToString();
                                    drBarCodeResult[BarCodeResultTableColumns.MouldCode.ToString()] = dsGrt.Tables[0].Rows[0]["MouldCode"].ToString();
                                    drBarCodeResult[BarCodeResultTableColumns.ispublicbody.ToString()] = dsGrt.Tables[0].Rows[0]["ispublicbody"].ToString();
                                    drBarCodeResult[BarCodeResultTableColumns.ispublicbodyTrach.ToString()] = "0";
                                    drBarCodeResult[BarCodeResultTableColumns.groutdate.ToString()] = dsGrt.Tables[0].Rows[0]["Groutingdate"].ToString();
                                    drBarCodeResult[BarCodeResultTableColumns.specialrepairflag.ToString()] = dsGrt.Tables[0].Rows[0]["SpecialRepairFlag"].ToString();
                                    drBarCodeResult[BarCodeResultTableColumns.isrefire.ToString()] = "0";
                                    drBarCodeResult[BarCodeResultTableColumns.LogoId.ToString()] = dsGrt.Tables[0].Rows[0]["logoid"].ToString();
                                    drBarCodeResult[BarCodeResultTableColumns.LogoCode.ToString()] = dsGrt.Tables[0].Rows[0]["logoCode"].ToString();
                                    drBarCodeResult[BarCodeResultTableColumns.LogoName.ToString()] = dsGrt.Tables[0].Rows[0]["logoName"].ToString();
                                }
                            }
                            else
                            {
                                // The continue branch reads the in-production record and joins it
                                // with the grouting detail, logo and goods tables.
                                // ispublicbodyTrach comes from a scalar subquery on the trash
                                // table for the same barcode. GOODSMODELforCheck is the grouting
                                // detail material code, or failing that the goods material code,
                                // or failing that the goods code, followed by '#' and the goods
                                // line type. For example, a missing detail code, goods material
                                // code M1 and line type 2 give "M1#2".
                                sqlGrt = @"select 
                                    TP_PM_InProduction.GroutingUserCode,
                                    TP_PM_InProduction.GroutingNum,
                                    TP_PM_InProduction.GroutingMouldCode as MouldCode,
                                    TP_PM_InProduction.ispublicbody,
                                     (select tp_pm_inproductiontrash.ispublicbody from 
                                     tp_pm_inproductiontrash where tp_pm_inproductiontrash.BarCode=:barcode) as ispublicbodyTrach,
                                    TP_PM_InProduction.Groutingdate,
                                    TP_PM_InProduction.SpecialRepairFlag,
                                    TP_PM_InProduction.IsReFire,
                                     tp_mst_logo.logoid, g.goodsid,g.goodscode,g.PlateLimitNum,
                                    --nvl(g.MaterialCode,g.GoodsCode) as GOODSMODELforCheck, -- 用物料编码验证产品型号是否一致
                                    nvl(gdd.MaterialCode, nvl(g.MaterialCode,g.GoodsCode)) ||'#'|| to_char(g.GOODS_LINE_TYPE) as GOODSMODELforCheck, -- 用物料编码验证产品型号是否一致
                                    --nvl(gdd.MaterialCode, g.GoodsCode) as GOODSMODELforCheck, -- 用物料编码验证产品型号是否一致
                                    tp_mst_logo.logocode,
                                    tp_mst_logo.logoname
                                    from TP_PM_InProduction left join TP_PM_GroutingDailyDetail gdd on gdd.GroutingDailyDetailID = tp_pm_inproduction.GroutingDailyDetailID
                                     left join tp_mst_logo
                                    on TP_PM_InProduction.logoid=tp_mst_logo.logoid
                                    LEFT JOIN TP_MST_GOODS G ON G.GoodsID = tp_pm_inproduction.goodsid
                                    where TP_PM_InProduction.BarCode=:barcode";
                                oraParams = new OracleParameter[]{new OracleParameter(":barcode", barcode)};
                                DataSet dsGrt = dbConn.GetSqlResultToDs(sqlGrt, oraParams);
                                // As in the start branch, only the first row is read. If no row
                                // matches, the extra columns stay unset.
                                if (dsGrt != null && dsGrt.Tables[0].Rows.Count > 0)
                                {
                                    drBarCodeResult[BarCodeResultTableColumns.UserCode.ToString()] = dsGrt.Tables[0].Rows[0]["GroutingUserCode"].ToString();
                                    drBarCodeResult[BarCodeResultTableColumns.Num.ToString()] = dsGrt.Tables[0].Rows[0]["GroutingNum"].ToString();
                                    drBarCodeResult[BarCodeResultTableColumns.MouldCode.ToString()] = dsGrt.Tables[0].Rows[0]["MouldCode"].ToString();
                                    drBarCodeResult[BarCodeResultTableColumns.ispublicbody.ToString()] = dsGrt.Tables[0].Rows[0]["ispublicbody"].ToString();
                                    drBarCodeResult[BarCodeResultTableColumns.ispublicbodyTrach.ToString()] = dsGrt.Tables[0].Rows[0]["ispublicbodyTrach"].ToString();
                                    drBarCodeResult[BarCodeResultTableColumns.groutdate.ToString()] = dsGrt.Tables[0].Rows[0]["Groutingdate"].ToString();
                                    drBarCodeResult[BarCodeResultTableColumns.specialrepairflag.ToString()] = dsGrt.Tables[0].Rows[0]["SpecialRepairFlag"].ToString();
                                    drBarCodeResult[BarCodeResultTableColumns.isrefire.ToString()] = dsGrt.Tables[0].Rows[0]["IsReFire"].ToString();
                                    drBarCodeResult[BarCodeResultTableColumns.LogoId.ToString()] = dsGrt.Tables[0].Rows[0]["logoid"].ToString();
                                    drBarCodeResult[BarCodeResultTableColumns.LogoCode.ToString()] = dsGrt.Tables[0].Rows[0]["logoCode"].ToString();
                                    drBarCodeResult[BarCodeResultTableColumns.LogoName.ToString()] = dsGrt.Tables[0].Rows[0]["logoName"].ToString();
                                    // GOODSMODELforCheck is stored as text. PlateLimitNum on the
                                    // next line is copied as the raw object, so a database null
                                    // stays DBNull rather than becoming an empty string.
                                    drBarCodeResult["GOODSMODELforCheck"] = dsGrt.Tables[0].Rows[0]["GOODSMODELforCheck"].ToString();
                                    drBarCodeResult["PlateLimitNum"] = dsGrt.Tables[0].Rows[0]["PlateLimitNum"];
                                }
                            }
                        }
                    }
                }
                // This is reached for every non-early path, including cases where the stored
                // procedure reported an error. Check failures reach the caller through ErrorMsg
                // and the status columns rather than as exceptions.
                dtBarCodeResult.Rows.Add(drBarCodeResult);
                dsBarCodeResult.Tables.Add(dtBarCodeResult);
                return dsBarCodeResult;
            }
            catch (Exception ex)
            {
                // Any exception from the database calls reaches the caller only after the finally
                // block has run.
                throw ex;
            }
            finally
            {
                // This runs after both returns and after an exception, and it closes the
                // connection only if it is still open.
                if (dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }
    }
}
