/*
 * Validates scanned barcodes for two quality-management operations against an Oracle database:
 * returning a handed-over finished product, and recycling a scrapped or rejected product at a
 * given procedure. Each static method opens its own connection from the shared connection string
 * and runs a chain of parameterized queries, where each step depends on the one before. Each
 * method closes its connection in a finally block. The first method normalizes the input barcode
 * through a database function and reports its outcome as a numeric result code plus a message. The
 * second collects every outcome, pass or fail, into a single-row result table whose Description
 * column carries the reason for rejection.
 */
using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using static Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Oracle.DataAccess.Client;
using System.Data;
namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    /// <summary>
    /// 质量模块逻辑类
    /// </summary>
    public partial class PMModuleLogic
    {
        #region 半检管理
        /// <summary>
        /// 半检过产成品录入 - 产成品退回
        /// </summary>
        /// <param name="barcode">条码</param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static ServiceResultEntity CancelFinishedHandoverBarcode(string barcode, SUserInfo sUserInfo)
        {
            // The connection is created outside the try so that the finally block can reach it;
            // every query below runs on this one connection.
            IDBConnection dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                dbConn.Open();

                ServiceResultEntity rEnt = new ServiceResultEntity();
                string BarCode = null;
                // The scanned value and the account go through the database function, and its
                // first column becomes the barcode for all later lookups. The raw input is kept
                // only for the messages.
                string sql = "select FUN_CMN_GetBarCode(:barcode,null,:accountid) From DUAL";
                OracleParameter[] sqlPara = new OracleParameter[]{
                        new OracleParameter(":barcode",OracleDbType.Varchar2,barcode,ParameterDirection.Input),
                        new OracleParameter(":accountid",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input)
                    };
                DataSet ds = dbConn.GetSqlResultToDs(sql, sqlPara);
                // If the function returns no row, BarCode stays null.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    BarCode = ds.Tables[0].Rows[0][0].ToString();
                }
                sql = @"select
                                FHUserID,
                                FHUserCode,
                                GoodsID,
                                GoodsCode,
                                GoodsName
                                from TP_PM_FinishedProduct
                                where BarCode=:BarCode";
                // This parameter array is reused unchanged by the grouting-detail lookup and the
                // detail query below, so all three filter on the normalized barcode.
                sqlPara = new OracleParameter[]{ 
                        new OracleParameter(":BarCode",OracleDbType.NVarchar2,BarCode,ParameterDirection.Input)
                    };
                ds = dbConn.GetSqlResultToDs(sql, sqlPara);
                // When a finished-product row exists, it passes only if FHUserCode is filled,
                // meaning a handover user was recorded; an empty value returns -1.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    string FHUserCode = ds.Tables[0].Rows[0]["FHUserCode"].ToString();
                    if (string.IsNullOrEmpty(FHUserCode))
                    {
                        rEnt.Result = -1;
                        rEnt.Message = "此产品【" + barcode + "】未交接，不能进行该操作";
                        return rEnt;
                    }
                }
                else
                {
                    // Result -2 is set before the branch because both messages below share it. The
                    // grouting-detail lookup only separates a barcode that was grouted but never
                    // became a finished product from one unknown to both tables.
                    rEnt.Result = -2;
                    sql = @"select GoodsCode from TP_PM_GroutingDailyDetail where BarCode=:BarCode";
                    ds = dbConn.GetSqlResultToDs(sql, sqlPara);
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        rEnt.Message = "此产品【" + barcode + "】不是产成品，不能进行该操作";
                    }
                    else
                    {
                        rEnt.Message = "此条码【" + barcode + "】无效，不能进行该操作";
                    }
                    return rEnt;
                }

                // Left joins keep the finished-product row even when order, logo, grouting detail
                // or goods data are missing. FinishedBarCode takes the grouting detail's outer
                // label code when present. Otherwise it joins the material code, the account's
                // work code, the logo tag code and the only-code, and Oracle's || operator treats
                // any null part as empty.
                sql = @"select 
                                    O.OrderNo,
                                    F.FHOrderID,
                                    F.FHTime,
                                    F.FHUserCode,
                                    F.BarCode,
                                    F.GoodsCode,
                                    L.LogoName,
                                    F.GroutingUserCode,
                                    F.GroutingMouldCode,
                                    F.GroutingDate,
                                    G.DeliverTime,
                                    L.LogoID,
                                    --(Goods.MaterialCode || L.tagcode || G.onlycode) as FinishedBarCode
                                    nvl(g.outlabelcode, Goods.MaterialCode || (select a.workcode from tp_mst_account a where a.accountid = g.accountid) || L.tagcode || G.onlycode) as FinishedBarCode
                                    from TP_PM_FinishedProduct  F
                                    left join TP_PM_Order  O 
                                    on F.FHOrderID=O.OrderID
                                    left join TP_MST_Logo L
                                    on F.LogoID=L.LogoID
                                    left join TP_PM_GroutingDailyDetail G
                                    on F.GroutingDailyDetailID=G.GroutingDailyDetailID
                                    left join TP_MST_Goods Goods 
                                    on F.GoodsID=Goods.GoodsID
                                    left join TP_MST_GoodsType GoodsType
                                    on Goods.GoodsTypeID=GoodsType.GoodsTypeID
                                    where F.BarCode=:BarCode";

                ds = dbConn.GetSqlResultToDs(sql, sqlPara);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    // Result 1 signals success, and the caller receives the joined detail rows in
                    // Data.
                    rEnt.Result = 1;
                    rEnt.Data = new DataSet();
                    // The table is copied because an ADO.NET DataTable can belong to only one
                    // DataSet, and this one still belongs to ds.
                    rEnt.Data.Tables.Add(ds.Tables[0].Copy());
                }
                else
                {
                    rEnt.Result = -2;
                    rEnt.Message = "条码【" + barcode + "】未注浆";
                    return rEnt;
                }

                return rEnt;
            }
            catch (System.Exception ex)
            {
                // Exceptions go on to the caller, and the finally block still runs.
                throw ex;
            }
            finally
            {
                // The connection is closed only when it is open, so a failed Open call raises no
                // second error here.
                if (dbConn.ConnState == ConnectionState.Open)
                    dbConn.Close();
            }
        }
        #endregion

        /// <summary>
        /// 验证回收标识条码
        /// </summary>
        /// <param name="procedureID">工序ID</param>
        /// <param name="barcode">条码</param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static DataSet CheckRecydingFlagBarcode(int procedureID, string barcode, SUserInfo sUserInfo)
        {

            // A new connection is made on each call; the method opens it, runs every check on it,
            // and closes it in finally.
            IDBConnection dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);

            try
            {
                dbConn.Open();

                //系统参数
                string sql = @"select settingcode,settingvalue,settingdefaultvalues from tp_mst_systemsetting
                                where Accountid=:Accountid and settingcode in ('S_PM_017','S_PM_018','S_PM_019','S_PM_020')";

                // The settings query is scoped to the user's account, so each account switches
                // each recycling path on or off on its own.
                OracleParameter[] param = new OracleParameter[] 
                          {
                                new OracleParameter("Accountid",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input),
                          };
                DataSet ds = dbConn.GetSqlResultToDs(sql, param);

                int S_PM_017 = 0;//判断回收标识-报损逻辑
                int S_PM_018 = 0;//判断回收标识-半检不合格逻辑
                int S_PM_019 = 0;//判断回收标识-复检不合格逻辑
                int S_PM_020 = 0;//判断回收标识-次品逻辑
                // Any of the four settings missing from the table keeps its default of 0. The
                // scrap-type checks further down treat 0 as that recycling path being disabled.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    // Rows are matched by setting code, so their order in the result does not
                    // matter. Only settingvalue is read.
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        if (dr["settingcode"].ToString() == "S_PM_017")
                        {
                            S_PM_017 = System.Convert.ToInt32(dr["settingvalue"]);
                        }
                        else if (dr["settingcode"].ToString() == "S_PM_018")
                        {
                            S_PM_018 = System.Convert.ToInt32(dr["settingvalue"]);
                        }
                        else if (dr["settingcode"].ToString() == "S_PM_019")
                        {
                            S_PM_019 = System.Convert.ToInt32(dr["settingvalue"]);
                        }
                        else if (dr["settingcode"].ToString() == "S_PM_020")
                        {
                            S_PM_020 = System.Convert.ToInt32(dr["settingvalue"]);
                        }
                    }
                }
                int goodsID = 0;
                string goodsCode = "";
                string goodsName = "";
                string usercode = "";
                // All outcomes are written into this one row, and nothing is added to the table
                // until the end, so a failed check still yields exactly one row.
                DataTable resultTb = CreateBarCodeResultTable();
                DataSet resultDs = new DataSet();
                DataRow resultDr = resultTb.NewRow();
                // flag turns true at the first failed check and stays true. Each later stage runs
                // only while it is false, so Description holds only the first failure reason.
                bool flag = false;

                //判断工序
                sql = @"select NodeType,ModelType from tp_pc_procedure where procedureid=:procedureid and ValueFlag=1";
                param = new OracleParameter[]
                  {
                        new OracleParameter(":procedureid",procedureID)
                  };
                // Only the existence of an active procedure (ValueFlag=1) decides this check.
                ds = dbConn.GetSqlResultToDs(sql, param);
                if (ds == null || ds.Tables[0].Rows.Count == 0)
                {
                    resultDr[BarCodeResultTableColumns.Description.ToString()] = "当前工序在系统中不存在";
                    flag = true;
                }

                if (!flag)
                {
                    // Only the first row is used below. Distinct collapses only identical rows, so
                    // a barcode whose details differ would return several rows, and the first one
                    // decides.
                    sql = @"select distinct GoodsID, GoodsCode,GoodsName,UserCode,DeliverFlag
                            from TP_PM_GroutingDailyDetail where BarCode=:barCode and ValueFlag=1 ";
                    param = new OracleParameter[]
                      {
                            new OracleParameter(":barCode",barcode)
                      };
                    ds = dbConn.GetSqlResultToDs(sql, param);
                    if (ds == null || ds.Tables[0].Rows.Count == 0)
                    {
                        // An aggregate query always returns exactly one row, so Rows[0] exists. A
                        // count of 0 means the barcode was never recorded; otherwise
                        // max(newbarcode) names the replacement. For example, a barcode with two
                        // replacement records reports the greater of the two new barcodes.
                        sql = "select count(barcode),max(newbarcode) from TP_PM_BarCodeRecord where BarCode=:barcode";
                        OracleParameter[] sqlPara = new OracleParameter[]{ 
                            new OracleParameter(":barCode",barcode)
                            };
                        DataSet ds1 = dbConn.GetSqlResultToDs(sql, sqlPara);
                        if (ds1 != null && System.Convert.ToInt32(ds1.Tables[0].Rows[0][0]) == 0)
                        {
                            resultDr[BarCodeResultTableColumns.Description.ToString()] = "无效条码[" + barcode + "]";
                            flag = true;
                        }
                        else
                        {
                            resultDr[BarCodeResultTableColumns.Description.ToString()] = "条码[" + barcode + "]已经被[" + ds1.Tables[0].Rows[0][1] + "]替换";
                            flag = true;
                        }
                    }
                    else
                    {
                        // Recycling needs the body to have been delivered; any DeliverFlag other
                        // than 1 rejects it.
                        if (System.Convert.ToInt32(ds.Tables[0].Rows[0]["DeliverFlag"]) != 1)
                        {
                            resultDr[BarCodeResultTableColumns.Description.ToString()] = "条码[" + barcode + "]未交坯，不能回收";
                            flag = true;
                        }
                        else
                        {
                            // These values feed the procedure-goods message and the result row.
                            // They stay 0 or empty when an earlier check failed.
                            goodsID = System.Convert.ToInt32(ds.Tables[0].Rows[0]["GoodsID"]);
                            goodsName = ds.Tables[0].Rows[0]["goodsName"].ToString();
                            goodsCode = ds.Tables[0].Rows[0]["GoodsCode"].ToString();
                            usercode = ds.Tables[0].Rows[0]["UserCode"].ToString();
                        }
                    }
                }
                if (!flag)//判断坯釉绑定信息
                {
                    // 注浆日志表中缺少坯釉绑定信息，在坯釉绑定表中查找
                    sql = @"select count(GoodsID) from TP_PC_ProcedureGoods where GoodsID=:GoodsID and ProcedureID=:ProcedureID";
                    param = new OracleParameter[]
                        {
                        new OracleParameter(":GoodsID",goodsID),
                        new OracleParameter(":ProcedureID",procedureID)
                        };
                    ds = dbConn.GetSqlResultToDs(sql, param);
                    // Exactly one procedure-goods mapping is required. A count of 0 (goods not
                    // configured for the procedure) and a count of 2 (duplicate configuration)
                    // both reject the barcode with the same message.
                    if (System.Convert.ToInt32(ds.Tables[0].Rows[0][0]) != 1)
                    {
                        resultDr[BarCodeResultTableColumns.Description.ToString()] = "条码[" + barcode + "]不可以经过该工序\n\r原因：条码对应的产品编码[" + goodsCode + "]没有在该工序中配置";
                        flag = true;
                    }
                }

                //在产产品不能回收
                if (!flag)
                {
                    sql = "select InScrapFlag,ISREWORKFLAG from tp_pm_inproduction where barcode=:barcode";
                    OracleParameter[] sqlPara = new OracleParameter[]{    
                     new OracleParameter(":barcode",barcode)
                    };
                    DataSet ds2 = dbConn.GetSqlResultToDs(sql, sqlPara);
                    // Any row in the in-production table rejects the barcode. The message is
                    // picked in order: a pending scrap flag comes first, then ISREWORKFLAG values
                    // 1 and 2 give the rework and repair reasons.
                    if (ds2 != null && ds2.Tables[0].Rows.Count > 0)
                    {
                        if (System.Convert.ToInt32(ds2.Tables[0].Rows[0]["InScrapFlag"]) == 1)
                        {
                            resultDr[BarCodeResultTableColumns.Description.ToString()] = "报损待审产品不能回收";
                        }
                        else if (System.Convert.ToInt32(ds2.Tables[0].Rows[0]["ISREWORKFLAG"]) == 1)
                        {
                            resultDr[BarCodeResultTableColumns.Description.ToString()] = "半检返工中不能回收";
                        }
                        else if (System.Convert.ToInt32(ds2.Tables[0].Rows[0]["ISREWORKFLAG"]) == 2)
                        {
                            resultDr[BarCodeResultTableColumns.Description.ToString()] = "半检返修中不能回收";
                        }
                        else
                        {
                            resultDr[BarCodeResultTableColumns.Description.ToString()] = "在产产品不能回收";
                        }
                        flag = true;
                    }

                    if (!flag)
                    {
                        // Only the newest active scrap record counts. If several share the latest
                        // CreateTime, the query returns them all and the first row decides.
                        sql = @"select GoodsLevelID,GoodsLevelTypeID,ScrapType,SpecialRepairFlag,RecyclingFlag,AuditStatus,SpecialRepairUserID from TP_PM_ScrapProduct where barcode=:barcode 
                                and ValueFlag=1 and CreateTime=
                                (select max(CreateTime) from TP_PM_ScrapProduct where barcode=:barcode 
                                and ValueFlag=1)";
                        param = new OracleParameter[]
                        {
                        new OracleParameter(":barcode",barcode)
                        };
                        ds = dbConn.GetSqlResultToDs(sql, param);
                        if (ds == null || ds.Tables[0].Rows.Count == 0)
                        {
                            resultDr[BarCodeResultTableColumns.Description.ToString()] = "不存在回收数据，不能回收";
                            flag = true;
                        }
                        else
                        {
                            //判断请报损
                            if (System.Convert.ToInt32(ds.Tables[0].Rows[0]["AuditStatus"]) == 1 && //回收数据审核状态未审核
                                System.Convert.ToInt32(ds.Tables[0].Rows[0]["GoodsLevelTypeID"]) != 9 &&//回收数据的级别不是报损
                                System.Convert.ToInt32(ds.Tables[0].Rows[0]["RecyclingFlag"]) == 0)//回收数据回收标识是未回收的
                            {
                                string sql1 = "select 1 from tp_pm_inproductiontrash where barcode=:barcode";
                                OracleParameter[] sqlPara1 = new OracleParameter[]{    
                                  new OracleParameter(":barcode",barcode)
                                 };
                                DataSet ds1 = dbConn.GetSqlResultToDs(sql1, sqlPara1);
                                if (ds1 == null || ds1.Tables[0].Rows.Count == 0)
                                {
                                    resultDr[BarCodeResultTableColumns.Description.ToString()] = "报损数据被清除，不能回收";
                                    flag = true;
                                }
                            }
                            else
                            {
                                resultDr[BarCodeResultTableColumns.Description.ToString()] = "不存在回收数据，不能回收";
                                flag = true;
                            }
                            //判断回收标识-系统设置
                            if (!flag)
                            {
                                // ScrapType picks the governing setting: 0 uses S_PM_017, 1 uses
                                // S_PM_020, 2 uses S_PM_018 and 3 uses S_PM_019. For example, a
                                // record with ScrapType 1 under an account whose S_PM_020 is 0 is
                                // rejected. A ScrapType outside 0 to 3 passes with no setting
                                // check.
                                if (System.Convert.ToInt32(ds.Tables[0].Rows[0]["ScrapType"]) == 0)
                                {//报损时确认有没有启用报损回收判断
                                    if (S_PM_017 == 0)
                                    {
                                        resultDr[BarCodeResultTableColumns.Description.ToString()] = "系统参数产品回收-报损未启用";
                                        flag = true;
                                    }
                                }
                                else if (System.Convert.ToInt32(ds.Tables[0].Rows[0]["ScrapType"]) == 1)
                                {//次品时确认有没有启用次品回收判断
                                    if (S_PM_020 == 0)
                                    {
                                        resultDr[BarCodeResultTableColumns.Description.ToString()] = "系统参数产品回收-次品未启用";
                                        flag = true;
                                    }
                                }
                                else if (System.Convert.ToInt32(ds.Tables[0].Rows[0]["ScrapType"]) == 2)
                                {//半检不合格回收时确认有没有启用回收判断
                                    if (S_PM_018 == 0)
                                    {
                                        resultDr[BarCodeResultTableColumns.Description.ToString()] = "系统参数产品回收-半检不合格未启用";
                                        flag = true;
                                    }
                                }
                                else if (System.Convert.ToInt32(ds.Tables[0].Rows[0]["ScrapType"]) == 3)
                                {//复检不合格回收时确认有没有启用回收判断
                                    if (S_PM_019 == 0)
                                    {
                                        resultDr[BarCodeResultTableColumns.Description.ToString()] = "系统参数产品回收-复检不合格未启用";
                                        flag = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // These four columns are written whatever the outcome, so a rejected row still
                // carries any goods data found before the failure.
                resultDr[BarCodeResultTableColumns.GoodsID.ToString()] = goodsID;
                resultDr[BarCodeResultTableColumns.GoodsCode.ToString()] = goodsCode;
                resultDr[BarCodeResultTableColumns.GoodsName.ToString()] = goodsName;
                resultDr[BarCodeResultTableColumns.GroutingUserCode.ToString()] = usercode;

                if (!flag)
                {//注浆日志
                    // Grouting details are added only for a barcode that passed every check. If no
                    // grouting row is found, these extra columns keep whatever the table initially
                    // gave them.
                    sql = @"select 
                                    TP_PM_GroutingDailyDetail.UserCode as GroutingUserCode,
                                    tp_pm_groutingdailydetail.groutingcount as GroutingNum,
                                    tp_pm_groutingdailydetail.GroutingMouldCode as MouldCode,
                                    tp_pm_groutingdailydetail.ispublicbody,
                                    tp_pm_groutingdailydetail.Groutingdate,
                                    tp_pm_groutingdailydetail.SpecialRepairFlag,
                                    tp_mst_logo.logoid,
                                    tp_mst_logo.logocode,
                                    tp_mst_logo.logoname
                                    from tp_pm_groutingdailydetail
                                    left join tp_mst_logo 
                                    on tp_pm_groutingdailydetail.logoid=tp_mst_logo.logoid
                                    where tp_pm_groutingdailydetail.BarCode=:barcode";
                    param = new OracleParameter[]
                        {
                         new OracleParameter(":barcode",barcode)
                        };
                    ds = dbConn.GetSqlResultToDs(sql, param);
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        // This overwrites the user code set earlier with the value from this
                        // grouting query, which has no ValueFlag filter.
                        resultDr[BarCodeResultTableColumns.GroutingUserCode.ToString()] = ds.Tables[0].Rows[0]["GroutingUserCode"].ToString();
                        resultDr[BarCodeResultTableColumns.GroutingNum.ToString()] = ds.Tables[0].Rows[0]["GroutingNum"].ToString();
                        resultDr[BarCodeResultTableColumns.MouldCode.ToString()] = ds.Tables[0].Rows[0]["MouldCode"].ToString();
                        resultDr[BarCodeResultTableColumns.IsPublicBody.ToString()] = ds.Tables[0].Rows[0]["ispublicbody"].ToString();
                        // IsRedo and GroutingType are fixed to "0" instead of being read from the
                        // database.
                        resultDr[BarCodeResultTableColumns.IsRedo.ToString()] = "0";
                        resultDr[BarCodeResultTableColumns.Groutingdate.ToString()] = ds.Tables[0].Rows[0]["Groutingdate"].ToString();
                        resultDr[BarCodeResultTableColumns.SpecialRepairFlag.ToString()] = ds.Tables[0].Rows[0]["SpecialRepairFlag"].ToString();
                        resultDr[BarCodeResultTableColumns.GroutingType.ToString()] = "0";
                        resultDr[BarCodeResultTableColumns.logoID.ToString()] = ds.Tables[0].Rows[0]["logoID"].ToString();
                        resultDr[BarCodeResultTableColumns.logoCode.ToString()] = ds.Tables[0].Rows[0]["logoCode"].ToString();
                        resultDr[BarCodeResultTableColumns.logoname.ToString()] = ds.Tables[0].Rows[0]["logoName"].ToString();
                    }
                }

                // The row is attached only after every column is set, and the table goes into a
                // new DataSet that the caller receives.
                resultTb.Rows.Add(resultDr);
                resultDs.Tables.Add(resultTb);
                return resultDs;
            }
            catch (System.Exception ex)
            {
                // Exceptions are rethrown to the caller, and the finally block still closes the
                // connection.
                throw ex;
            }
            finally
            {
                if (dbConn.ConnState == ConnectionState.Open)
                    dbConn.Close();
            }
        }
    }
}
