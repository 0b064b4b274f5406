/*
 * Read-only lookups for production inspection, rework, defect and semi-finished sampling screens,
 * each a static method that builds its own Oracle connection from DataManager.ConnectionString,
 * runs parameterised SQL or a stored procedure, and closes the connection in finally when it is
 * still open. No state is shared between methods, so they can be called in any order. The worker
 * check runs two queries in sequence and reports failure through ErrMsg rather than an exception.
 * Semi-test retrieval merges three query results into one DataSet of named tables. The dry-repair
 * barcode check folds stored-procedure output parameters and a grouting detail row into a single
 * result row.
 */
using System;
using System.Data;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Oracle.DataAccess.Client;
using static Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using Brisalin.LANLEVO.PRD.WCF.DataModels;


namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    /// <summary>
    /// 生产检验模块逻辑
    /// </summary>
    public partial class PMModuleLogic
    {
        

        /// <summary>
        /// 校验工号是否为该工序的生产工号
        /// </summary>
        /// <returns>校验结果</returns>
        public static CheckProcedureUserResult CheckProcedureUser(int procedureID,string UserCode , SUserInfo sUserInfo)
        {
            // A fresh connection per call; the finally block closes it only when ConnState reports
            // Open, so a failed Open leaves nothing to close.
            IDBConnection idb = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                idb.Open();

                // 根据用户编码取得用户的ID
                string strSQL1 = @"SELECT TP_MST_USER.ispublicbody,TP_MST_USER.USERID,TP_MST_USER.UserCode,TP_MST_USER.UserName,nvl(TP_PC_ProcedureUser.Userid,0) as ProcedureUserid FROM TP_MST_USER 
                                    left join (select TP_PC_ProcedureUser.Userid from TP_PC_ProcedureUser where TP_PC_ProcedureUser.ProcedureID=:ProcedureID) TP_PC_ProcedureUser
                                    on TP_PC_ProcedureUser.Userid=TP_MST_USER.UserID 
                                    WHERE TP_MST_USER.UserCode=:UserCode and  TP_MST_USER.ValueFlag = 1 and TP_MST_USER.IsWorker=1 and TP_MST_USER.AccountID=:accountID";

                // The left join first limits TP_PC_ProcedureUser to this procedure, so nvl yields
                // 0 when the worker exists but is not assigned to it. The WHERE clause keeps only
                // active workers (ValueFlag 1, IsWorker 1) in the caller's account, so a code from
                // another account reads as not found.
                OracleParameter[] paras1 = 
                {
                    new OracleParameter(":ProcedureID",OracleDbType.Int32,procedureID,ParameterDirection.Input),
                    new OracleParameter(":UserCode",OracleDbType.Varchar2,UserCode,ParameterDirection.Input),
                    new OracleParameter(":accountID",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input)
                };

                DataSet ds1 = idb.GetSqlResultToDs(strSQL1, paras1); 
                CheckProcedureUserResult result = new CheckProcedureUserResult();

                // Three outcomes, and only the first row is read: no row gives MSG_CMN_W019 with
                // the code and a label; a row with ProcedureUserid 0 gives MSG_PM_W006; otherwise
                // the user fields are filled. Example: code found but not assigned to procedure
                // 12, so ProcedureUserid is 0 and only ErrMsg is set.
                if (ds1 != null && ds1.Tables.Count > 0 && ds1.Tables[0].Rows.Count > 0)
                {
                    if (Convert.ToInt32(ds1.Tables[0].Rows[0]["ProcedureUserid"]) == 0)
                    {
                        result.ErrMsg = string.Format(Messages.MSG_PM_W006, UserCode);
                    }
                    else
                    {
                        result.UserID = Convert.ToInt32(ds1.Tables[0].Rows[0]["UserID"]);
                        result.UserCode = ds1.Tables[0].Rows[0]["UserCode"].ToString();
                        result.UserName = ds1.Tables[0].Rows[0]["UserName"].ToString();
                        // Normalised to 1 only when the column text is exactly "1"; any other
                        // value, including DBNull (which becomes an empty string), gives 0.
                        result.Ispublicbody = ds1.Tables[0].Rows[0]["Ispublicbody"].ToString() == "1" ? 1 : 0;
                    }
                }
                else
                {
                    result.ErrMsg = string.Format(Messages.MSG_CMN_W019, UserCode, "生产工号");
                }

                // The staff check runs only after the first query succeeded, because it needs
                // result.UserID; on an earlier failure UserID keeps its default.
                if (string.IsNullOrEmpty(result.ErrMsg))
                {
                    // Counts staff linked to the user through tp_mst_userstaff that are valid
                    // (valueflag 1) with staffstatus 1 or 2. A count of 0 sets MSG_PM_W005 while
                    // UserID, UserCode and UserName stay filled, so callers must test ErrMsg, not
                    // the ID, to know whether the check passed.
                    strSQL1 = @"
                    select count(*) from tp_hr_staff where staffid in(select staffid 
                        from tp_mst_userstaff where userid=:userID) and valueflag=1 and (staffstatus=1 or staffstatus=2)";
                    paras1 = new OracleParameter[]
                    {
                        new OracleParameter(":userID",OracleDbType.Int32,result.UserID,ParameterDirection.Input)
                    };
                    string ret = idb.GetSqlResultToStr(strSQL1, paras1);
                    if (int.Parse(ret) == 0)
                    {
                        result.ErrMsg = string.Format(Messages.MSG_PM_W005, UserCode);
                    }
                }
                // An empty ErrMsg means both checks passed; any message means the worker is
                // rejected.
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Guarding on the state lets finally run safely whether the failure came before or
                // after Open.
                if (idb.ConnState == ConnectionState.Open)
                {
                    idb.Close();                
                }
            }
        }


        /// <summary>
        /// 根据条码取得产品生产数据
        /// </summary>
        /// <param name="procedureID">工序ID</param>
        /// <param name="barcode">条码</param>
        /// <returns>生产数据</returns>
        public static DataSet GetProductionByBarcode(int procedureID, string barcode)
        {
            IDBConnection idb = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                idb.Open();
                

                // 获取生产数据，做数据项的反馈
                string strSQL1 = @"select t.ProductionDataID,t.Barcode,t.GoodsID,t.GoodsCode,t.GoodsName,t.UserID,t.UserCode,t.UserName
                                       ,t.DefectFlag,t.ReworkProcedureID,t.Remarks
                                  from TP_PM_ProductionData t where t.barcode=:barcode and t.ProcedureID=" + procedureID + "";

                // Only the barcode is bound as a parameter; the procedure ID is appended into the
                // SQL text as an int. All rows matching barcode and procedure are returned.
                OracleParameter[] paras1 = 
                {
                    new OracleParameter(":barcode",barcode)
                };

                // No row-count check: when nothing matches, the caller gets a DataSet whose table
                // has no rows.
                DataSet ds1 = idb.GetSqlResultToDs(strSQL1, paras1);
                
                return ds1;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (idb.ConnState == ConnectionState.Open)
                {
                    idb.Close(); 
                }
            }
        }

        /// <summary>
        /// 根据条码取得产品生产后序工序数据
        /// </summary>
        /// <param name="procedureID">工序ID</param>
        /// <param name="barcode">条码</param>
        /// <returns>生产后序工序数据</returns>
        public static DataSet GetReworkProcedureByBarcode(int procedureID, string barcode)
        {
            IDBConnection idb = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                idb.Open();

                // Returns procedures recorded for this barcode in TP_PM_ProductionData with
                // ProcedureModel 1 and ModelType 0, renamed to ReworkProcedure* columns. The ID
                // and name aliases match those of GetReworkProcedureByProcedureID, with
                // ReworkProcedureCode added here.
                string strSQL1 = @"select t.ProcedureID as ReworkProcedureID, t.ProcedureCode as ReworkProcedureCode, t.ProcedureName as ReworkProcedureName 
                                        from TP_PM_ProductionData t 
                                        where t.ProcedureModel=1 and t.ModelType=0 and t.barcode=:barcode ";

                OracleParameter[] paras1 = 
                {
                    new OracleParameter(":barcode",barcode)
                };

                DataSet ds1 = idb.GetSqlResultToDs(strSQL1, paras1);
                
                return ds1;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (idb.ConnState == ConnectionState.Open)
                {
                    idb.Close();
                }
            }
        }

        /// <summary>
        /// 根据工序ID取得产品生产后序工序数据(只取得标记为‘特殊返工工序’的后序工序)
        /// </summary>
        /// <param name="procedureID">工序ID</param>
        /// <returns>生产后序工序数据</returns>
        public static DataSet GetReworkProcedureByProcedureID(int procedureID)
        {
            IDBConnection idb = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                idb.Open();

                // The subquery finds the production line of the given procedure, then every active
                // procedure on that line flagged IsSpecialRework is listed in displayno order. The
                // given procedure itself appears when it carries the flag. The flags are compared
                // as the string '1'.
                string strSQL1 = @"select ProcedureID as ReworkProcedureID ,ProcedureName as ReworkProcedureName
                                from TP_PC_Procedure p where ProductionLineID
                                in(
                                  select ProductionLineID from TP_PC_Procedure where ProcedureID=:ProcedureID
                                ) and p.valueflag='1'
                                and IsSpecialRework='1' order by p.displayno ";


                OracleParameter[] paras1 = 
                {
                    new OracleParameter(":ProcedureID",OracleDbType.Int32,procedureID,ParameterDirection.Input)
                };

                DataSet ds1 = idb.GetSqlResultToDs(strSQL1, paras1);

                return ds1;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (idb.ConnState == ConnectionState.Open)
                {
                    idb.Close();
                }
            }
        }

        /// <summary>
        /// 根据生产数据ID取得产品缺陷数据
        /// </summary>
        /// <param name="ProductionDataID">生产数据ID</param>
        /// <returns>产品缺陷数据</returns>
        public static DataSet GetProductionDefectByProductionDataID(int ProductionDataID)
        {
            IDBConnection idb = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                // The production data ID is an int appended into the SQL text, which is why no
                // parameter array is passed below.
                idb.Open();

                // 获取生产缺陷数据
                string strSQL1 = @"select   replace(
                                         concat(TP_PM_Defect.DefectCode||'->',TP_PM_Defect.DefectName) ,
                                         concat(TP_PM_Defect.DefectCode||'->',TP_PM_Defect.DefectCode||'->'),TP_PM_Defect.DefectCode||'->'
                                         )
                                         as DefectName,
                                        replace(
                                         concat(TP_PM_Defect.DefectPositionCode||'->',TP_PM_Defect.DefectPositionName) ,
                                         concat(TP_PM_Defect.DefectPositionCode||'->',TP_PM_Defect.DefectPositionCode||'->'),TP_PM_Defect.DefectPositionCode||'->'
                                         )
                                         as DefectPositionName,
                                        TP_PM_Defect.DefectProcedureName
                                    ,TP_PM_Defect.DefectUserCode,TP_PM_Defect.DefectUserName,TP_PM_Defect.Remarks,TP_MST_Jobs.JobsName,TP_MST_DefectFine.DefectFineCode as DefectFine,
                                    TP_PM_Defect.DefectDeductionNum,
(SELECT listagg(to_char(s.staffname), ',') within GROUP(ORDER BY s.staffid)
  FROM tp_pm_defectresponsible dp
 INNER JOIN tp_hr_staff s
    ON s.staffid = dp.staffid
   where dp.productiondefectid = TP_PM_Defect.PRODUCTIONDEFECTID) DefectStaffNames
                                    from TP_PM_Defect left join TP_MST_Jobs on TP_PM_Defect.DefectJobs=TP_MST_Jobs.JobsID 
                                    left join TP_MST_DefectFine on TP_PM_Defect.DefectFine=TP_MST_DefectFine.DefectFineID
                                    where TP_PM_Defect.ProductionDataID=" + ProductionDataID + "";

                
                // The replace calls build "code->name" labels and collapse a doubled prefix. For
                // code X and name "X->Y", concat gives "X->X->Y" and the replace turns "X->X->"
                // into "X->", giving "X->Y"; a name without that prefix is left as "X->name". The
                // listagg subquery joins the responsible staff names with commas in staffid order
                // and yields null when a defect has no responsible staff.
                DataSet ds1 = idb.GetSqlResultToDs(strSQL1, null);
                
                return ds1;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (idb.ConnState == ConnectionState.Open)
                {
                    idb.Close();
                }
            }
        }

        /// <summary>
        /// 获取缺陷位置
        /// </summary>
        /// <param name="positionCode">缺陷位置编码</param>
        /// <returns>错误信息、缺陷位置ID及缺陷位置名称</returns>
        public static object GetDefectPosition(string positionCode, SUserInfo sUserInfo)
        {
            IDBConnection idb = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                idb.Open();

                // Matches only active positions in the caller's account with exactly this code.
                string strSQL1 = @"select DEFECTPOSITIONID,
                                            DEFECTPOSITIONCODE,
                                            DEFECTPOSITIONNAME,
                                            concat(DEFECTPOSITIONCODE||'->',DEFECTPOSITIONNAME) as DEFECTPOSITIONCODEANDNAME
                                    from TP_MST_DEFECTPOSITION
                                    where AccountID=:accountID and DEFECTPOSITIONCODE=:defectpositioncode and ValueFlag=1";

                OracleParameter[] paras1 = 
                {
                    new OracleParameter(":accountID",sUserInfo.AccountID),
                    new OracleParameter(":defectpositioncode",positionCode)
                };

                DataSet ds1 = idb.GetSqlResultToDs(strSQL1, paras1);

                // Returns null only when no table comes back. Otherwise it returns an anonymous
                // object whose members callers can reach only through dynamic or reflection. A
                // missing code gives an error message with ID 0 and an empty name; a found code
                // gives an empty message.
                if (ds1 != null && ds1.Tables.Count > 0)
                {
                    string errormsg = string.Empty;
                    int defectPositionID = 0;
                    string defectpositionname = string.Empty;
                    if (ds1.Tables[0].Rows.Count == 0)
                    {
                        errormsg = "缺陷位置在系统中不存在";
                    }
                    else
                    {
                        // Only the first row is used. The mixed-case column names resolve against
                        // Oracle's upper-case columns because DataTable column lookup falls back
                        // to a case-insensitive match.
                        defectPositionID = int.Parse(ds1.Tables[0].Rows[0]["defectPositionID"].ToString());
                        defectpositionname = ds1.Tables[0].Rows[0]["defectpositionname"].ToString();
                    }
                    return (new { errormsg, defectPositionID, defectpositionname });
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (idb.ConnState == ConnectionState.Open)
                {
                    idb.Close();
                }
            }
        }


        //获取半成品抽检信息
        public static DataSet GetSemiTestByID(int semiTestID)
        {
            IDBConnection idb = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                idb.Open();
                // Collects the three results below in a fixed order: header, detail lines, defect
                // lines.
                DataSet retDs = new DataSet();
                //1、半成品抽检基础信息
                string strsql = @"select 
                                    TP_MST_User.Userid,
                                    TP_MST_User.Usercode,
                                    TP_MST_User.Username,
                                    TP_PM_SemiTest.TestDate,
                                    TP_PM_SemiTest.Remarks,
                                    TP_PM_SemiTest.Optimestamp,
                                    TP_PM_SemiTest.AuditStatus,
                                    TP_PM_SemiTest.SemiTestType
                                    from TP_PM_SemiTest
                                    left join TP_MST_User
                                    on TP_PM_SemiTest.TestUserID= TP_MST_User.Userid
                                    where TP_PM_SemiTest.SemiTestID=:SemiTestID";
                //2、生产明细
                string strDetailSql = @"select 
                                    TP_PM_SemiTestDetail.Semitestdetailid,
                                    TP_PM_SemiTestDetail.Groutinguserid,
                                    TP_PM_SemiTestDetail.Goodsid,
                                    TP_PM_SemiTestDetail.Goodscode,
                                    TP_PM_SemiTestDetail.Goodsname,
                                    TP_PM_SemiTestDetail.Testnum,
                                    TP_PM_SemiTestDetail.Scrapnum,
                                    TP_PM_SemiTestDetail.Scrapreason,
                                    TP_PM_SemiTestDetail.Feedback,
                                    TP_MST_Goods.Goodsspecification,
                                    TP_MST_Goods.Goodsmodel,
                                    TP_MST_GoodsType.GoodsTypeName
                                    from TP_PM_SemiTestDetail
                                    left join TP_MST_Goods
                                    on TP_PM_SemiTestDetail.Goodsid=TP_MST_Goods.Goodsid
                                    left join TP_MST_GoodsType
                                    on TP_MST_Goods.Goodstypeid=TP_MST_GoodsType.Goodstypeid
                                    where TP_PM_SemiTestDetail.Semitestid=:SemiTestID";

                //3、生产缺陷明细
                string strDefectSql = @"select 
                                    TP_PM_SemiTestDefect.SemiTestDefectID,
                                    TP_PM_SemiTestDefect.SemiTestDetailID,
                                    TP_PM_SemiTestDefect.SemiTestID,
                                    TP_PM_SemiTestDefect.SemiTestDate,
                                    TP_PM_SemiTestDefect.Defectid,
                                    TP_PM_SemiTestDefect.Defectpositionid,
                                    TP_PM_SemiTestDefect.DefectNum
                                    from TP_PM_SemiTestDefect
                                    where TP_PM_SemiTestDefect.Semitestid=:SemiTestID
                                    ";
                // One parameter array serves all three queries, since each filters on the same
                // SemiTestID.
                OracleParameter[] paras = 
                {
                   new OracleParameter(":SemiTestID",OracleDbType.Int32,semiTestID,ParameterDirection.Input) 
                };

                // Each table is renamed so callers can find it by name in the combined DataSet. An
                // unknown ID still yields all three tables, just with no rows. The header uses a
                // left join, so user columns are null when the test user is missing.
                DataSet ds1 = idb.GetSqlResultToDs(strsql, paras);
                ds1.Tables[0].TableName = "TP_PM_SemiTest";

                DataSet ds2 = idb.GetSqlResultToDs(strDetailSql, paras);
                ds2.Tables[0].TableName = "TP_PM_SemiTestDetail";

                DataSet ds3 = idb.GetSqlResultToDs(strDefectSql, paras);
                ds3.Tables[0].TableName = "TP_PM_SemiTestDefect";

                // Copy is required because a DataTable can belong to only one DataSet; adding
                // ds1.Tables[0] itself would throw. Defect rows refer to detail rows through
                // SemiTestDetailID, but no DataRelation is created between the tables.
                retDs.Tables.Add(ds1.Tables[0].Copy());
                retDs.Tables.Add(ds2.Tables[0].Copy());
                retDs.Tables.Add(ds3.Tables[0].Copy());
                return retDs;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (idb.ConnState == ConnectionState.Open)
                {
                    idb.Close();
                }
            }
        }


        /// <summary>
        /// 查询半成品抽检列表内容
        /// </summary>
        public static DataSet SearchSemiTestList(SemiTestEntity semiTestEntity, SUserInfo user)
        {
            IDBConnection db = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                db.Open();
                // ODP.NET binds parameters by position unless BindByName is set, so in that case
                // this order, with out_result seventh, must match the procedure signature. The ref
                // cursor out_result is what produces the returned table. Dates and the user-ID
                // list are passed straight from the entity.
                OracleParameter[] parasAudit ={
                                             new OracleParameter("in_begindate",OracleDbType.Date,semiTestEntity.beginDate,ParameterDirection.Input),
                                             new OracleParameter("in_enddate",OracleDbType.Date,semiTestEntity.endDate,ParameterDirection.Input),
                                             new OracleParameter("in_accountID",OracleDbType.Int32,user.AccountID,ParameterDirection.Input),
                                             new OracleParameter("in_testuserIDS",OracleDbType.NVarchar2,semiTestEntity.TestUserIDS,ParameterDirection.Input),                                                                      
                                             new OracleParameter("in_currentUserID",OracleDbType.Int32,user.UserID,ParameterDirection.Input),
                                             new OracleParameter("in_remarks",OracleDbType.NVarchar2,semiTestEntity.Remarks,ParameterDirection.Input),
                                             new OracleParameter("out_result",OracleDbType.RefCursor,ParameterDirection.Output),
                                             new OracleParameter("in_semitesttype",OracleDbType.Int32,semiTestEntity.SemiTestType,ParameterDirection.Input),
                                             new OracleParameter("in_testuserid",OracleDbType.Int32,semiTestEntity.TestUserID,ParameterDirection.Input)
                                          };

                // The procedure receives the current user ID as well as the filter values, so the
                // returned rows can depend on who is asking.
                DataSet resultDs = db.ExecStoredProcedure("PRO_PM_SearchSemiTestList", parasAudit);
                return resultDs;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (db.ConnState == ConnectionState.Open)
                    db.Close();
            }

        }

        /// <summary>
        /// 查询半成品抽检信息
        /// </summary>
        public static DataSet SearchSemiTestInfo(int semitestID, SUserInfo user)
        {
            IDBConnection db = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                db.Open();


                // Looks up one sampling record within the caller's account; the ref cursor
                // supplies the returned table.
                OracleParameter[] paras1 ={
                                             new OracleParameter("in_semitestID",OracleDbType.Int32,semitestID,ParameterDirection.Input),
                                             new OracleParameter("in_accountID",OracleDbType.Int32,user.AccountID,ParameterDirection.Input),
                                             new OracleParameter("out_result",OracleDbType.RefCursor,ParameterDirection.Output)
                                          };

                DataSet resultDs = db.ExecStoredProcedure("PRO_PM_SearchSemiTestInfo", paras1);
                return resultDs;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (db.ConnState == ConnectionState.Open)
                    db.Close();
            }

        }

        /// <summary>
        /// 查询半成品抽检明细信息
        /// </summary>
        public static DataSet SearchSemiTestDetailInfo(int semitestDetailID, SUserInfo user)
        {
            IDBConnection db = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                db.Open();

                // Same shape as the header lookup, keyed by a detail line ID instead of the
                // sampling ID.
                OracleParameter[] paras1 ={
                                             new OracleParameter("in_semitestDetailID",OracleDbType.Int32,semitestDetailID,ParameterDirection.Input),
                                             new OracleParameter("in_accountID",OracleDbType.Int32,user.AccountID,ParameterDirection.Input),
                                             new OracleParameter("out_result",OracleDbType.RefCursor,ParameterDirection.Output)
                                          };

                DataSet resultDs = db.ExecStoredProcedure("PRO_PM_SearchSemiTestDetail", paras1);
                return resultDs;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (db.ConnState == ConnectionState.Open)
                    db.Close();
            }

        }


        /// <summary>
        /// 获取重烧标识
        /// </summary>
        public static DataSet GetReFine(string barcode)
        {
            IDBConnection db = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {

                // Reads IsReFire from the row with the highest ProductionDataID for this barcode.
                // An unknown barcode makes max() null, the outer equality then matches nothing,
                // and the table comes back empty.
                string strSQL = @"select IsReFire from tp_PM_ProductionData where ProductionDataid=(select max(ProductionDataid) from tp_PM_ProductionData where barcode=:barcode)";
                OracleParameter[] parameters = { new OracleParameter(":barcode", barcode) };

                db.Open();
                DataSet ds = db.GetSqlResultToDs(strSQL, parameters);
                // Closing inside try means finally finds the connection no longer Open and skips
                // its own Close.
                db.Close();

                return ds;
            }
            catch (Exception e)
            {
                // The catch also closes before rethrowing; the Open check in finally keeps that
                // from closing twice.
                if (db.ConnState == ConnectionState.Open)
                    db.Close();

                throw e;
            }
            finally
            {
                if (db.ConnState == ConnectionState.Open)
                    db.Close();
            }

        }

        /// <summary>
        /// 干修条码解析
        /// </summary>
        /// <param name="barcode">条码</param>
        /// <returns>条码解析结果</returns>
        public static DataSet CheckDryRepairBarcode(int procedureID, string barcode, SUserInfo sUserInfo)
        {
            IDBConnection idb = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                idb.Open();

                // Output parameters are sized (2000 for the message, 50 for the text values)
                // because variable-length output needs a buffer; the integer output needs no size.
                OracleParameter[] procParas = new OracleParameter[]
                {
                    new OracleParameter("in_procedureid",OracleDbType.Int32,procedureID,ParameterDirection.Input),
                    new OracleParameter("in_barcode",OracleDbType.NVarchar2,barcode,ParameterDirection.Input),
                    new OracleParameter("out_errMsg",OracleDbType.NVarchar2,2000,null,ParameterDirection.Output),
                    new OracleParameter("out_goodsID",OracleDbType.Int32,ParameterDirection.Output),
                    new OracleParameter("out_goodsCode",OracleDbType.NVarchar2,50,null,ParameterDirection.Output),
                    new OracleParameter("out_goodsName",OracleDbType.NVarchar2,50,null,ParameterDirection.Output),
                    new OracleParameter("out_groutingUserCode",OracleDbType.NVarchar2,50,null,ParameterDirection.Output)
                };
                // The procedure's result arrives only through the output parameters; the returned
                // DataSet is not used.
                idb.ExecStoredProcedure("pro_pm_checkdryrepairbarcode", procParas);

                DataTable dt = CreateBarCodeResultTable();
                DataSet dsRet = new DataSet();
                DataRow dr = dt.NewRow();
                // A null Oracle output value renders as the text "null" through ToString, so that
                // text is treated as no value. Literal backslash sequences in the message are
                // turned into real line-break characters.
                dr[BarCodeResultTableColumns.RESULTMSG.ToString()] = ((procParas[2].Value.ToString() == "null") ? "" : (procParas[2].Value.ToString().Replace("\\n\\r", "\n\r")));
                // With no goods ID, 0 is stored; otherwise the raw output value goes into the
                // column.
                dr[BarCodeResultTableColumns.GOODSID.ToString()] = ((procParas[3].Value.ToString() == "null") ? 0 : procParas[3].Value);
                dr[BarCodeResultTableColumns.GOODSCODE.ToString()] = (object)((procParas[4].Value.ToString() == "null") ? "" : procParas[4].Value);
                dr[BarCodeResultTableColumns.GOODSNAME.ToString()] = (object)((procParas[5].Value.ToString() == "null") ? "" : procParas[5].Value);
                //班长编码
                dr[BarCodeResultTableColumns.PROPERTYVALUE1.ToString()] = (object)((procParas[6].Value.ToString() == "null") ? 0 : procParas[6].Value);

                string strSQLDEC = @"
select 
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
                // Grouting details are fetched only when the procedure returned no error message,
                // that is, when it accepted the barcode.
                if (procParas[2].Value.ToString() == "null")
                {
                    OracleParameter[] paras1 ={
                                             new OracleParameter(":barcode",barcode)
                                          };
                    DataSet desdset = idb.GetSqlResultToDs(strSQLDEC, paras1);




                    // Only the first grouting row is used. PROPERTYVALUE1 from the procedure is
                    // overwritten with the grouting user code. PROPERTYVALUE6 and PROPERTYVALUE9
                    // are fixed at "0", and the logo columns come from the left join, so they are
                    // empty when the detail has no logo.
                    if (desdset != null && desdset.Tables[0].Rows.Count > 0)
                    {
                        dr[BarCodeResultTableColumns.PROPERTYVALUE1.ToString()] = desdset.Tables[0].Rows[0]["GroutingUserCode"].ToString();
                        dr[BarCodeResultTableColumns.PROPERTYVALUE3.ToString()] = desdset.Tables[0].Rows[0]["GroutingNum"].ToString();
                        dr[BarCodeResultTableColumns.PROPERTYVALUE4.ToString()] = desdset.Tables[0].Rows[0]["MouldCode"].ToString();
                        dr[BarCodeResultTableColumns.PROPERTYVALUE5.ToString()] = desdset.Tables[0].Rows[0]["ispublicbody"].ToString();
                        dr[BarCodeResultTableColumns.PROPERTYVALUE6.ToString()] = "0";
                        dr[BarCodeResultTableColumns.PROPERTYVALUE7.ToString()] = desdset.Tables[0].Rows[0]["Groutingdate"].ToString();
                        dr[BarCodeResultTableColumns.PROPERTYVALUE8.ToString()] = desdset.Tables[0].Rows[0]["SpecialRepairFlag"].ToString();
                        dr[BarCodeResultTableColumns.PROPERTYVALUE9.ToString()] = "0";
                        dr[BarCodeResultTableColumns.PROPERTYVALUE11.ToString()] = desdset.Tables[0].Rows[0]["logoID"].ToString();
                        dr[BarCodeResultTableColumns.PROPERTYVALUE12.ToString()] = desdset.Tables[0].Rows[0]["logoCode"].ToString();
                        dr[BarCodeResultTableColumns.PROPERTYVALUE13.ToString()] = desdset.Tables[0].Rows[0]["logoName"].ToString();             
                    }
                }
                // The row is added in every case, so callers always get one table with exactly one
                // row and tell failure from success by a non-empty RESULTMSG.
                dt.Rows.Add(dr);
                dsRet.Tables.Add(dt);
                return dsRet;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (idb.ConnState == ConnectionState.Open)
                {
                    idb.Close();                
                }
            }
        }
    }
}
