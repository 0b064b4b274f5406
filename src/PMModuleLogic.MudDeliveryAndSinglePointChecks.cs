/*
 * Checks scanned barcodes against Oracle production tables and returns a one-row result table, or
 * returns the user fields of a production-data record. Each public method opens its own connection
 * from ClsDbFactory, runs its queries in order, and closes the connection in finally.
 * CheckBarcodeDeliverMud either hands off to CheckBarcode or reads the barcode's status in
 * TP_PM_USEDBARCODE and, for status 1, loads the grouting detail and checks the product against
 * TP_PC_ProcedureGoods. CheckBarcodeSinglePoint converts the barcode, calls the stored procedure
 * PRO_PM_CheckBarcode and fills extra columns from TP_PM_INPRODUCTION.
 * CheckBarcodeDeliverMudSinglePoint repeats the status path and also returns the grouting detail
 * ID through a ref argument.
 */
using System;
using System.Data;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using System.Transactions;
using System.Linq;
using Oracle.DataAccess.Client;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using Brisalin.LANLEVO.PRD.Basics.Library;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    /// <summary>
    /// 生产管理逻辑类
    /// </summary>
    public partial class PMModuleLogic
    {
        /// <summary>
        /// 根据生产资料Id获取报损记录信息
        /// </summary>
        /// <param name="ProductionDataID"></param>
        /// <returns></returns>
        public static DataSet GetScrapProductUserCodeByProductionDataID(int ProductionDataID)
        {
            //查询该条码的相关信息
            IDBConnection dbConn = ClsDbFactory
                                    .CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            // Whether the query succeeds or throws, the finally block closes the connection.
            try
            {
                dbConn.Open();
                string sql = @"select UserID,UserCode,UserName from TP_PM_ProductionDataIn
                                     where ProductionDataID=:ProductionDataID";
                // The ID is bound as an Int32 input parameter, so the SQL text never contains the
                // caller's value.
                OracleParameter[] os = { new OracleParameter(":ProductionDataID", OracleDbType.Int32, ProductionDataID, ParameterDirection.Input) };
                // The finally block runs after this return. That is harmless because a DataSet
                // keeps its rows after the connection closes.
                return dbConn.GetSqlResultToDs(sql,os );
            }
            catch (Exception ex)
            {
                // Errors go back to the caller unchanged apart from the rethrow. The finally block
                // still closes the connection first.
                throw ex;
            }
            finally
            {
                // The state check covers the case where Open itself threw and the connection never
                // opened.
                if (dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }



        }

        /// <summary>
        /// 检查条码是否有效、是否可以通过该工序（送泥工序专用）
        /// </summary>
        /// <param name="procedureID">工序ID</param>
        /// <param name="barcode">条码</param>
        /// <returns>返回表格内容，表头为：
        ///             0: 提示信息（有无效的信息，则其他列的值都无效）
        ///             1：产品ID
        ///             2：产品编码
        ///             3：产品名称
        ///             14:   是否可以继续推进- 1: 不可推进
        ///             4：本工序成型人ID
        ///             5: 本工序成型人CODE
        ///             6：本工序成型人名称
        ///             7：本工序成型数量 
        ///             8：磨具号
        ///             9：是否为坯体：1 是 0 否
        ///             10:招单明细ID
        ///             11:成型日期
        ///             12:是否做特修：1 是 0 否                      
        ///             15:LogoID
        ///             16:LogoCode
        ///             17:LogoName
        ///             18:成型限制周期（天）
        ///             19:需要检查的条码
        /// </returns>
        public static DataSet CheckBarcodeDeliverMud(int procedureID, string barcode, SUserInfo sUserInfo, bool isInn = false)
        {
            // One connection serves every query in this method. The early returns into
            // CheckBarcode do not use it, but finally still closes it.
            IDBConnection dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                dbConn.IgnoreCase = false;
                dbConn.Open();

                // With isInn false, the procedure's node type decides whether CheckBarcode handles
                // the barcode. With isInn true, the method goes straight to the used-barcode
                // status check.
                if (!isInn)
                {
                    //首先检查该工序是不是首个结点
                    string sqlnb = @"select NodeType from tp_pc_procedure where procedureid=:procedureid";
                    // Appending "" turns a null result into an empty string. A procedure ID with
                    // no row therefore gives "" and takes the else branch below.
                    string nodeBegin = dbConn.GetSqlResultToObj(sqlnb, new OracleParameter[] { new OracleParameter(":procedureid", procedureID) }) + "";
                    // Node type "1" hands off to CheckBarcode only when IsNodeBegin returns 0. For
                    // any other count, such as 1, control falls through to the status check below.
                    if (nodeBegin == "1")
                    {
                        //首个结点就不检查直接增加条码
                        int c = PMModuleLogicDAL.IsNodeBegin(dbConn, barcode);   //用存储过程判断是否已经有记录了（锁定表）
                        if (c == 0) //未进入该条码，检查条码
                        {
                            // CheckBarcode's result is returned unchanged, so none of the status
                            // logic below runs for this barcode.
                            return CheckBarcode(procedureID, barcode, sUserInfo, true);
                        }
                    }
                    else
                    {
                        // Every node type other than "1", including the empty string from a
                        // missing procedure, is handled entirely by CheckBarcode.
                        return CheckBarcode(procedureID, barcode, sUserInfo, true);
                    }
                }
                //1、先检查条码是否进入已被使用条码库
                string sql = "select barcodestatus,GroutingDailyDetailid from TP_PM_USEDBARCODE where BarCode=:barcode";
                OracleParameter[] os = { new OracleParameter("barcode", OracleDbType.NVarchar2, barcode, ParameterDirection.Input) };
                // Only Rows[0] of this result is read later. If several rows share the barcode,
                // the first one returned decides the outcome.
                DataSet ds = dbConn.GetSqlResultToDs(sql, os);

                //创建需要返回的表格
                DataTable resultTable = CreateBarCodeResultTable();
                DataSet resultDs = new DataSet();
                //定义需要返回的行
                DataRow newRow = resultTable.NewRow();
                // The scanned barcode is written before any checks, so every outcome, including
                // invalid ones, echoes it back.
                newRow[Constant.BarCodeResultTableColumns.barcode.ToString()] = barcode;   //增加条码的存储

                // A barcode with no row in the used-barcode table gets the invalid message, and no
                // product columns are filled.
                if (ds != null && ds.Tables[0].Rows.Count == 0)
                {
                    newRow[Constant.BarCodeResultTableColumns.PromptMessage.ToString()] = "无效条码[" + barcode + "]";
                }
                else
                {
                    //检查barcodestatus 0正常   -1：大替换   1工序进出     2报损   3正常流程结束    4返工    5质检     6特修进入    7返回上一个窑车 8挤泥重新进入 9指定下一工序排产明细10借用11被设置不合格（强制）12非正常资材耗损（如条码丢失）13印花结点超出换版次数限制
                    if (ds.Tables[0].Rows[0]["barcodestatus"].ToString() == "-1")
                    {
                        // Status -1 reports the replacement barcode. max() picks the largest
                        // newbarcode recorded for this barcode, compared as text when the column
                        // is character data.
                        sql = "select max(newbarcode) from TP_PM_BarCodeRecord where BarCode=:barcode";
                        os = new OracleParameter[] { new OracleParameter(":barcode", barcode) };
                        string newbarcode = dbConn.GetSqlResultToStr(sql, os);
                        newRow[Constant.BarCodeResultTableColumns.PromptMessage.ToString()] = "条码已被替换,新条码为" + newbarcode;
                    }
                    else if (ds.Tables[0].Rows[0]["barcodestatus"].ToString() == "2")
                    {
                        // Status 2 stops here with a scrap message and no product data.
                        newRow[Constant.BarCodeResultTableColumns.PromptMessage.ToString()] = "产品已成型报损";
                    }
                    else if (ds.Tables[0].Rows[0]["barcodestatus"].ToString() == "3" || ds.Tables[0].Rows[0]["barcodestatus"].ToString() == "4")
                    {
                        // Statuses 3 and 4 share one message and one outcome, and no product data
                        // is loaded.
                        newRow[Constant.BarCodeResultTableColumns.PromptMessage.ToString()] = "产品已在产";
                    }
                    else if (ds.Tables[0].Rows[0]["barcodestatus"].ToString() == "1")
                    {
                        // Status 1 is the only status that loads product data. An empty
                        // PromptMessage is what marks the barcode as passing. Statuses 0 and 5 to
                        // 13 match no branch, so this method leaves PromptMessage unset for them.
                        newRow[Constant.BarCodeResultTableColumns.PromptMessage.ToString()] = "";//推进中
                        // The left joins keep the grouting detail row even when no logo, user or
                        // goods row matches. Those columns then come back as DBNull, and ToString
                        // turns DBNull into an empty string.
                        sql = @"select 
                                    tp_pm_GroutingDailyDetail.GoodsID,
                                    tp_pm_GroutingDailyDetail.GoodsCode,
                                    tp_pm_GroutingDailyDetail.GoodsName,
                                    tp_pm_GroutingDailyDetail.UserID as GroutingUserID,
                                    tp_pm_GroutingDailyDetail.UserCode as GroutingUserCode,
                                    tp_mst_user.username as GroutingUserName,
                                    tp_pm_GroutingDailyDetail.groutingcount as GroutingNum,
                                    tp_pm_GroutingDailyDetail.GroutingMouldCode as MouldCode,
                                    tp_pm_GroutingDailyDetail.ispublicbody,
                                    tp_pm_GroutingDailyDetail.Groutingdate,
                                    tp_pm_GroutingDailyDetail.SpecialRepairFlag,
                                    tp_mst_logo.logoid,
                                    tp_mst_logo.logocode,
                                    tp_mst_logo.logoname,
                                    TP_MST_Goods.DeliverLimitCycle
                                    from 
                                    tp_pm_GroutingDailyDetail
                                    left join tp_mst_logo
                                    on tp_pm_GroutingDailyDetail.logoid=tp_mst_logo.logoid
                                    left join tp_mst_user
                                    on tp_pm_GroutingDailyDetail.userid=tp_mst_user.userid
                                    left join TP_MST_Goods
                                    on tp_pm_GroutingDailyDetail.GoodsID=TP_MST_Goods.GoodsID
                                    where tp_pm_GroutingDailyDetail.groutingdailydetailid=:groutingdailydetailid";
                        // The detail ID comes from the first query's row and is bound as a string.
                        // It must be read before ds is reassigned on the next line.
                        os = new OracleParameter[] { new OracleParameter(":groutingdailydetailid", ds.Tables[0].Rows[0]["GroutingDailyDetailid"].ToString()) };

                        // ds now holds the grouting detail. The used-barcode row is no longer
                        // reachable after this.
                        ds = dbConn.GetSqlResultToDs(sql, os);

                        // If no detail row is found, the result keeps the empty PromptMessage set
                        // above and carries no product columns.
                        if (ds != null && ds.Tables[0].Rows.Count > 0)
                        {
                            //2、检查该产品能不能进入该工序
                            sql = "select count(GoodsID) from TP_PC_ProcedureGoods where GoodsID=:GoodsID and ProcedureID=:ProcedureID";
                            // GoodsID is read from the grouting detail, so the check uses the
                            // product that was actually moulded for this barcode.
                            OracleParameter[] ps = { new OracleParameter(":GoodsID", ds.Tables[0].Rows[0]["GoodsID"].ToString()),
                                                      new OracleParameter(":ProcedureID",procedureID)};
                            DataSet ds2 = dbConn.GetSqlResultToDs(sql, ps);
                            // The count must be exactly "1". For example, a count of 0 (not
                            // configured) and a count of 2 (duplicate configuration rows) both
                            // give the rejection message.
                            if (ds2.Tables[0].Rows[0][0].ToString() != "1")
                            {
                                // The message embeds the barcode and the product code so the
                                // operator can see which configuration is missing.
                                newRow[Constant.BarCodeResultTableColumns.PromptMessage.ToString()] = "条码[" + barcode + "]不可以经过该工序\n\r原因：条码对应的产品编码[" + ds.Tables[0].Rows[0]["GoodsCode"].ToString() + "]没有在该工序中配置";
                            }
                            else
                            {
                                newRow[Constant.BarCodeResultTableColumns.goodsID.ToString()] = ds.Tables[0].Rows[0]["GoodsID"].ToString();
                                newRow[Constant.BarCodeResultTableColumns.goodsCode.ToString()] = ds.Tables[0].Rows[0]["GoodsCode"].ToString();
                                newRow[Constant.BarCodeResultTableColumns.goodsName.ToString()] = ds.Tables[0].Rows[0]["GoodsName"].ToString();
                                // This value is overwritten with 0 again after the branches, so it
                                // does not change the result.
                                newRow[Constant.BarCodeResultTableColumns.isPromotion.ToString()] = 0;   //是否可推进，正常进入为0，可推进为1
                                newRow[Constant.BarCodeResultTableColumns.GroutingUserName.ToString()] = ds.Tables[0].Rows[0]["GroutingUserName"].ToString();
                                newRow[Constant.BarCodeResultTableColumns.GroutingUserCode.ToString()] = ds.Tables[0].Rows[0]["GroutingUserCode"].ToString();
                                newRow[Constant.BarCodeResultTableColumns.GroutingUserID.ToString()] = ds.Tables[0].Rows[0]["GroutingUserID"].ToString();
                                newRow[Constant.BarCodeResultTableColumns.GroutingNum.ToString()] = ds.Tables[0].Rows[0]["GroutingNum"].ToString();
                                newRow[Constant.BarCodeResultTableColumns.MouldCode.ToString()] = ds.Tables[0].Rows[0]["MouldCode"].ToString();
                                newRow[Constant.BarCodeResultTableColumns.PublicBodyFlag.ToString()] = ds.Tables[0].Rows[0]["ispublicbody"].ToString();
                                // The detail ID column is filled with the literal "0", not with
                                // the ID found above.
                                newRow[Constant.BarCodeResultTableColumns.GroutingDailyDetailid.ToString()] = "0";
                                newRow[Constant.BarCodeResultTableColumns.Groutingdate.ToString()] = ds.Tables[0].Rows[0]["Groutingdate"].ToString();
                                newRow[Constant.BarCodeResultTableColumns.SpecialRepairFlag.ToString()] = ds.Tables[0].Rows[0]["SpecialRepairFlag"].ToString();
                                newRow[Constant.BarCodeResultTableColumns.OtherProcedureFlag.ToString()] = "0";
                                newRow[Constant.BarCodeResultTableColumns.logoID.ToString()] = ds.Tables[0].Rows[0]["logoid"].ToString();
                                newRow[Constant.BarCodeResultTableColumns.logoCode.ToString()] = ds.Tables[0].Rows[0]["logocode"].ToString();
                                newRow[Constant.BarCodeResultTableColumns.logoName.ToString()] = ds.Tables[0].Rows[0]["logoname"].ToString();
                                // DeliverLimitCycle comes from the goods master through the left
                                // join. It is empty when the product has no goods row.
                                newRow[Constant.BarCodeResultTableColumns.DeliverLimitCycle.ToString()] = ds.Tables[0].Rows[0]["DeliverLimitCycle"].ToString();
                            }
                        }
                    }
                }
                // isPromotion is forced to 0 for every outcome that reaches this point, whether
                // the barcode passed or failed.
                newRow[Constant.BarCodeResultTableColumns.isPromotion.ToString()] = 0;
                // The returned DataSet always holds exactly one table with exactly one row.
                resultTable.Rows.Add(newRow);
                resultDs.Tables.Add(resultTable);
                return resultDs;

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }


        /// <summary>
        /// 检查条码是否有效、是否可以通过该工序（单点工序）
        /// </summary>
        /// <param name="procedureID">工序ID</param>
        /// <param name="barcode">条码</param>
        /// <returns>返回表格内容，表头为：
        ///             0: 提示信息（有无效的信息，则其他列的值都无效）
        ///             1：产品ID
        ///             2：产品编码
        ///             3：产品名称
        ///             14:   是否可以继续推进- 1: 不可推进
        ///             4：人ID
        ///             5: 人Code
        ///             6：人名称
        ///             7：成型数量 
        ///             8：磨具号
        ///             9：是否为坯体：1 是 0 否
        ///             10:招单明细ID
        ///             11:成型日期
        ///             12:是否做特修：1 是 0 否
        ///             15:LogoID
        ///             16:LogoCode
        ///             17:LogoName
        ///             19:需要检查的条码
        ///             20:水印编码
        /// </returns>
        public static DataSet CheckBarcodeSinglePoint(int procedureID, string barcode, SUserInfo sUserInfo)
        {
            //查询该条码的相关信息
            IDBConnection dbConn = ClsDbFactory
                                    .CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            // Both the failure path and the normal path return from inside this try, so finally
            // closes the connection in either case.
            try
            {
                dbConn.Open();

                DataTable resultTable = CreateBarCodeResultTable();
                DataSet resultDs = new DataSet();
                //定义需要返回的行
                DataRow newRow = resultTable.NewRow();

                // GetConvertBarCode receives the open connection. Its return value replaces the
                // scanned barcode for every later step. An empty string is treated as failure.
                string oldBarcode = GetConvertBarCode(dbConn, barcode, procedureID, sUserInfo);
                // On failure the row gets only the invalid message and isPromotion 0. The barcode
                // column is left unset.
                if (oldBarcode == string.Empty)
                {
                    //失败 ，找不到进库数据
                    newRow[Constant.BarCodeResultTableColumns.PromptMessage.ToString()] = "无效条码";
                    newRow[Constant.BarCodeResultTableColumns.isPromotion.ToString()] = 0;
                    resultTable.Rows.Add(newRow);
                    resultDs.Tables.Add(resultTable);
                    return resultDs;
                }

                // The converted barcode, not the scanned one, is stored in the row and passed to
                // the stored procedure.
                newRow[Constant.BarCodeResultTableColumns.barcode.ToString()] = oldBarcode;
                barcode = oldBarcode;

                // Outputs are read back by position: index 2 is the message, 3 to 6 are the goods
                // and grouting fields, and 7 is the status flag. Reordering this array would break
                // every read below.
                OracleParameter[] ps = {
                                        new OracleParameter("in_procedureid",OracleDbType.Int32,procedureID,ParameterDirection.Input),
                                           new OracleParameter("in_barcode",OracleDbType.NVarchar2,barcode,ParameterDirection.Input),
                                           new OracleParameter("out_errMsg", OracleDbType.NVarchar2, 2000, null, ParameterDirection.Output),
                                           new OracleParameter("out_goodsID", OracleDbType.Int32, ParameterDirection.Output),
                                           new OracleParameter("out_goodsCode", OracleDbType.NVarchar2, 50, null, ParameterDirection.Output),
                                           new OracleParameter("out_goodsName", OracleDbType.NVarchar2, 50, null, ParameterDirection.Output),
                                           new OracleParameter("out_groutingUserCode", OracleDbType.NVarchar2, 50, null, ParameterDirection.Output),
                                           new OracleParameter("out_errMsg_Status", OracleDbType.Varchar2, 50,"", ParameterDirection.Output)

                                      };


                // The procedure fills the output parameters in place. Their values are read from
                // ps after the call returns.
                dbConn.ExecStoredProcedure("PRO_PM_CheckBarcode", ps);

                // The text "null" is treated as no message. Escaped "\n\r" sequences in the
                // returned text are turned into a real newline and carriage return, so "A\\n\\rB"
                // is shown on two lines.
                newRow[Constant.BarCodeResultTableColumns.PromptMessage.ToString()] = (ps[2].Value.ToString() == "null" ? "" : ps[2].Value.ToString().Replace("\\n\\r", "\n\r"));
                // tempMissingState stays 0 unless the status flag asks for a missing-barcode
                // record.
                int tempMissingState = 0;
                // A status output of "1" writes a missing record through AddBarCodeMissing. Its
                // return value becomes the isPromotion value for the row.
                if (!(ps[7].Value == null) && ps[7].Value.ToString() == "1")
                {
                    //放入缺失表
                    tempMissingState = AddBarCodeMissing(dbConn, barcode, procedureID, sUserInfo);
                }
                // A null goods ID becomes 0, and null text fields below become "".
                newRow[Constant.BarCodeResultTableColumns.goodsID.ToString()] = ps[3].Value.ToString() == "null" ? 0 : ps[3].Value;
                newRow[Constant.BarCodeResultTableColumns.goodsCode.ToString()] = ps[4].Value.ToString() == "null" ? "" : ps[4].Value;
                newRow[Constant.BarCodeResultTableColumns.goodsName.ToString()] = ps[5].Value.ToString() == "null" ? "" : ps[5].Value;
                // A null grouting user code falls back to 0, not to "", unlike the other text
                // outputs.
                newRow[Constant.BarCodeResultTableColumns.GroutingUserCode.ToString()] = ps[6].Value.ToString() == "null" ? 0 : ps[6].Value;
                
                newRow[Constant.BarCodeResultTableColumns.isPromotion.ToString()] = tempMissingState;

                // Extra detail is loaded only when the status output is null. When the status is
                // "1" or any other value, the row holds only the stored procedure's outputs.
                if (ps[7].Value.ToString() == "null")
                {
                    // WATERLABELCODE prefers the code mapped for this goods and logo pair and
                    // falls back to the goods master's code through nvl. The scalar subquery must
                    // return at most one row, or Oracle raises an error.
                    string sql = @"SELECT PI.GROUTINGUSERCODE,
       PI.GROUTINGNUM,
       PI.GROUTINGMOULDCODE AS MOULDCODE,
       PI.ISPUBLICBODY,
       PI.GROUTINGDATE,
       PI.SPECIALREPAIRFLAG,
       L.LOGOID,
       L.LOGOCODE,
       L.LOGONAME,
       nvl((select gls.WATERLABELCODE
              from TP_MST_GOODSLOGOSAP gls
             where gls.goodsid = PI.goodsid
               and gls.logoid = PI.LOGOID)
           ,GOODS.WATERLABELCODE) WATERLABELCODE
  FROM TP_PM_INPRODUCTION PI
  LEFT JOIN TP_MST_LOGO L
    ON PI.LOGOID = L.LOGOID
  LEFT JOIN TP_MST_GOODS GOODS
    ON PI.GOODSID = GOODS.GOODSID
 WHERE PI.BARCODE = :BARCODE";
                    // ps is reassigned here. All stored-procedure outputs have already been copied
                    // into the row, so the earlier parameter array is no longer needed.
                    ps = new OracleParameter[]{ 
                                                    new OracleParameter(":BARCODE",barcode) 
                                                    };
                    DataSet ds = dbConn.GetSqlResultToDs(sql, ps);
                    // When the barcode has no in-production row, the row keeps only the
                    // stored-procedure values.
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        // This overwrites the GroutingUserCode taken from the procedure output
                        // with the value from the in-production table.
                        newRow[Constant.BarCodeResultTableColumns.GroutingUserCode.ToString()] = ds.Tables[0].Rows[0]["GROUTINGUSERCODE"].ToString();
                        newRow[Constant.BarCodeResultTableColumns.GroutingNum.ToString()] = ds.Tables[0].Rows[0]["GROUTINGNUM"].ToString();
                        newRow[Constant.BarCodeResultTableColumns.MouldCode.ToString()] = ds.Tables[0].Rows[0]["MOULDCODE"].ToString();
                        newRow[Constant.BarCodeResultTableColumns.PublicBodyFlag.ToString()] = ds.Tables[0].Rows[0]["ISPUBLICBODY"].ToString();
                        // As in the other checks, the detail ID column is filled with "0".
                        newRow[Constant.BarCodeResultTableColumns.GroutingDailyDetailid.ToString()] = "0";
                        newRow[Constant.BarCodeResultTableColumns.Groutingdate.ToString()] = ds.Tables[0].Rows[0]["GROUTINGDATE"].ToString();
                        newRow[Constant.BarCodeResultTableColumns.SpecialRepairFlag.ToString()] = ds.Tables[0].Rows[0]["SPECIALREPAIRFLAG"].ToString();
                        newRow[Constant.BarCodeResultTableColumns.OtherProcedureFlag.ToString()] = "0";
                        newRow[Constant.BarCodeResultTableColumns.logoID.ToString()] = ds.Tables[0].Rows[0]["LOGOID"].ToString();
                        newRow[Constant.BarCodeResultTableColumns.logoCode.ToString()] = ds.Tables[0].Rows[0]["LOGOCODE"].ToString();
                        newRow[Constant.BarCodeResultTableColumns.logoName.ToString()] = ds.Tables[0].Rows[0]["LOGONAME"].ToString();
                        newRow[Constant.BarCodeResultTableColumns.WaterLabelCode.ToString()] = ds.Tables[0].Rows[0]["WATERLABELCODE"].ToString();

                        //是否需要检查条码序列化
                        sql = @"SELECT CODECHECKFLAG FROM TP_PC_PROCEDURE WHERE PROCEDUREID = :PROCEDUREID";
                        ps = new OracleParameter[]{ 
                                                    new OracleParameter(":PROCEDUREID",procedureID) 
                                                    };
                        // CODECHECKFLAG is read only when the in-production row exists. It tells
                        // the caller whether the barcode needs a sequence check at this procedure.
                        DataTable dt = dbConn.GetSqlResultToDt(sql, ps);

                        if (dt != null && dt.Rows.Count > 0)
                        {
                            // Appending "" turns a DBNull flag into an empty string.
                            newRow[Constant.BarCodeResultTableColumns.CodeCheckFlag.ToString()] = dt.Rows[0]["CODECHECKFLAG"] + "";
                        }
                    }
                }

                // The result is a single row in a single table, the same shape as the failure path
                // above.
                resultTable.Rows.Add(newRow);
                resultDs.Tables.Add(resultTable);
                return resultDs;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }

        /// <summary>
        /// Runs the same used-barcode status check as CheckBarcodeDeliverMud, without the node-type
        /// routing into CheckBarcode and without the user-name and delivery-cycle columns. It also
        /// reports the grouting detail ID through the ref argument. That argument changes only for
        /// status 1, and a status-1 row whose GroutingDailyDetailid is empty makes Convert.ToInt32
        /// throw FormatException.
        /// </summary>
        public static DataSet CheckBarcodeDeliverMudSinglePoint(int procedureID, string barcode, SUserInfo sUserInfo, ref int? GroutingDailyDetailID)
        {
            //查询该条码的相关信息
            IDBConnection dbConn = ClsDbFactory
                                    .CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                dbConn.Open();


                // The barcode column is selected as well, so the replacement lookup below uses the
                // value as stored.
                string sql = "select barcodestatus,barcode,GroutingDailyDetailid from TP_PM_USEDBARCODE where barcode=:barcode";
                OracleParameter[] os = { new OracleParameter("barcode", OracleDbType.NVarchar2, barcode, ParameterDirection.Input) };
                DataSet ds = dbConn.GetSqlResultToDs(sql, os);


                //创建需要返回的表格
                DataTable resultTable = CreateBarCodeResultTable();
                DataSet resultDs = new DataSet();
                //定义需要返回的行
                DataRow newRow = resultTable.NewRow();
                newRow[Constant.BarCodeResultTableColumns.barcode.ToString()] = barcode;   //增加条码的存储

                // No matching row gives the invalid message, and the ref argument keeps whatever
                // value the caller passed in.
                if (ds != null && ds.Tables[0].Rows.Count == 0)
                {
                    newRow[Constant.BarCodeResultTableColumns.PromptMessage.ToString()] = "无效条码[" + barcode + "]";
                }
                else
                {

                    if (ds.Tables[0].Rows[0]["barcodestatus"].ToString() == "-1")
                    {
                        sql = "select max(newbarcode) from TP_PM_BarCodeRecord where BarCode=:barcode";
                        // The replacement lookup is keyed by the stored barcode from the first
                        // row, not by the caller's input.
                        os = new OracleParameter[] { new OracleParameter(":barcode", ds.Tables[0].Rows[0]["barcode"].ToString()) };
                        string newbarcode = dbConn.GetSqlResultToStr(sql, os);
                        newRow[Constant.BarCodeResultTableColumns.PromptMessage.ToString()] = "条码已被替换,新条码为" + newbarcode;
                    }
                    else if (ds.Tables[0].Rows[0]["barcodestatus"].ToString() == "2")
                    {
                        newRow[Constant.BarCodeResultTableColumns.PromptMessage.ToString()] = "产品已成型报损";
                    }
                    else if (ds.Tables[0].Rows[0]["barcodestatus"].ToString() == "3" || ds.Tables[0].Rows[0]["barcodestatus"].ToString() == "4")
                    {
                        newRow[Constant.BarCodeResultTableColumns.PromptMessage.ToString()] = "产品已在产";
                    }  
                    else if (ds.Tables[0].Rows[0]["barcodestatus"].ToString() == "1")
                    {
                        newRow[Constant.BarCodeResultTableColumns.PromptMessage.ToString()] = "";//推进中

                        // The ref value is set before the detail lookup. The caller therefore gets
                        // the ID even if the detail row is missing or the product fails the
                        // procedure check.
                        GroutingDailyDetailID = Convert.ToInt32(ds.Tables[0].Rows[0]["GroutingDailyDetailid"].ToString());
                        // This query has no user or goods join, so GroutingUserName,
                        // GroutingUserID and DeliverLimitCycle are never filled by this method.
                        sql = @"select 
                                    tp_pm_GroutingDailyDetail.groutingdailydetailid,
                                    tp_pm_GroutingDailyDetail.GoodsID,
                                    tp_pm_GroutingDailyDetail.GoodsCode,
                                    tp_pm_GroutingDailyDetail.GoodsName,
                                    tp_pm_GroutingDailyDetail.UserCode as GroutingUserCode,
                                    tp_pm_GroutingDailyDetail.groutingcount as GroutingNum,
                                    tp_pm_GroutingDailyDetail.GroutingMouldCode as MouldCode,
                                    tp_pm_GroutingDailyDetail.ispublicbody,
                                    tp_pm_GroutingDailyDetail.Groutingdate,
                                    tp_pm_GroutingDailyDetail.SpecialRepairFlag,
                                    tp_mst_logo.logoid,
                                    tp_mst_logo.logocode,
                                    tp_mst_logo.logoname
                                    from 
                                    tp_pm_GroutingDailyDetail
                                    left join tp_mst_logo
                                    on tp_mst_logo.logoid=tp_pm_GroutingDailyDetail.logoid
                                    where tp_pm_GroutingDailyDetail.groutingdailydetailid=:groutingdailydetailid";
                        os = new OracleParameter[] { new OracleParameter(":groutingdailydetailid", ds.Tables[0].Rows[0]["GroutingDailyDetailid"].ToString()) };

                        ds = dbConn.GetSqlResultToDs(sql, os);

                        if (ds != null && ds.Tables[0].Rows.Count > 0)
                        {
                            // This assignment repeats the value set above, because the query
                            // filters on the same ID.
                            GroutingDailyDetailID = Convert.ToInt32(ds.Tables[0].Rows[0]["GroutingDailyDetailid"].ToString());

                            //2、检查该产品能不能进入该工序
                            sql = "select count(GoodsID) from TP_PC_ProcedureGoods where GoodsID=:GoodsID and ProcedureID=:ProcedureID";
                            OracleParameter[] ps = { new OracleParameter(":GoodsID", ds.Tables[0].Rows[0]["GoodsID"].ToString()),
                                                      new OracleParameter(":ProcedureID",procedureID)};
                            DataSet ds2 = dbConn.GetSqlResultToDs(sql, ps);
                            // As in CheckBarcodeDeliverMud, only a count of exactly "1" lets the
                            // product through. Both 0 and duplicate rows give the rejection
                            // message.
                            if (ds2.Tables[0].Rows[0][0].ToString() != "1")
                            {
                                newRow[Constant.BarCodeResultTableColumns.PromptMessage.ToString()] = "条码[" + barcode + "]不可以经过该工序\n\r原因：条码对应的产品编码[" + ds.Tables[0].Rows[0]["GoodsCode"].ToString() + "]没有在该工序中配置";
                            }
                            else
                            {
                                newRow[Constant.BarCodeResultTableColumns.goodsID.ToString()] = ds.Tables[0].Rows[0]["GoodsID"].ToString();
                                newRow[Constant.BarCodeResultTableColumns.goodsCode.ToString()] = ds.Tables[0].Rows[0]["GoodsCode"].ToString();
                                newRow[Constant.BarCodeResultTableColumns.goodsName.ToString()] = ds.Tables[0].Rows[0]["GoodsName"].ToString();
                                newRow[Constant.BarCodeResultTableColumns.isPromotion.ToString()] = 0;   //是否可推进，正常进入为0，可推进为1
                                newRow[Constant.BarCodeResultTableColumns.GroutingUserCode.ToString()] = ds.Tables[0].Rows[0]["GroutingUserCode"].ToString();
                                newRow[Constant.BarCodeResultTableColumns.GroutingNum.ToString()] = ds.Tables[0].Rows[0]["GroutingNum"].ToString();
                                newRow[Constant.BarCodeResultTableColumns.MouldCode.ToString()] = ds.Tables[0].Rows[0]["MouldCode"].ToString();
                                newRow[Constant.BarCodeResultTableColumns.PublicBodyFlag.ToString()] = ds.Tables[0].Rows[0]["ispublicbody"].ToString();
                                // The detail ID column is filled with "0". The real ID is returned
                                // only through the ref argument.
                                newRow[Constant.BarCodeResultTableColumns.GroutingDailyDetailid.ToString()] = "0";
                                newRow[Constant.BarCodeResultTableColumns.Groutingdate.ToString()] = ds.Tables[0].Rows[0]["Groutingdate"].ToString();
                                newRow[Constant.BarCodeResultTableColumns.SpecialRepairFlag.ToString()] = ds.Tables[0].Rows[0]["SpecialRepairFlag"].ToString();
                                newRow[Constant.BarCodeResultTableColumns.OtherProcedureFlag.ToString()] = "0";
                                newRow[Constant.BarCodeResultTableColumns.logoID.ToString()] = ds.Tables[0].Rows[0]["logoid"].ToString();
                                newRow[Constant.BarCodeResultTableColumns.logoCode.ToString()] = ds.Tables[0].Rows[0]["logoCode"].ToString();
                                newRow[Constant.BarCodeResultTableColumns.logoName.ToString()] = ds.Tables[0].Rows[0]["logoName"].ToString();

                            }
                        }
                    }

                }
                // isPromotion is 0 for every outcome, so this method never marks a barcode for
                // continued advance.
                newRow[Constant.BarCodeResultTableColumns.isPromotion.ToString()] = 0;
                resultTable.Rows.Add(newRow);
                resultDs.Tables.Add(resultTable);
                return resultDs;

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }

    }
}
