/*
 * Gives the production execution service its static data access: two factories for empty
 * check-result tables, lookups for defects and defect positions, a chain of queries that finds the
 * procedure, job and staff responsible for a defect on a barcode, and a staff pay report call.
 * Each database method creates its own Oracle connection from DataManager.ConnectionString, runs
 * one or two commands and closes the connection in its finally block, so no connection or other
 * state is shared between calls. The duty queries line up by their inputs:
 * GetDutyProcedureByBarCode yields ProductionDataID and UserID per procedure,
 * GetDutyJobsCodeByUser takes the user and that ID to list jobs, and GetDutyStaffByUserIDAndJobs
 * takes the ID, user and job to list staff. The single-item lookups return an anonymous object
 * whose msg is empty on success, or null when the query yields no table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using static Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Basics.Library;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Oracle.DataAccess.Client;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    /// <summary>
    ///   
    /// 描述:生产执行BLL类
    /// 日期：2013/1/10 13:50:54 
    /// </summary>
    public partial class PMModuleLogic
    {
        /// <summary>
        /// 创建条码检查结果表
        /// </summary>
        /// <returns></returns>
        public static DataTable CreateBarCodeResultTable()
        {
            // The fixed order below gives the barcode check columns stable positions: BarCode is
            // column 0, GoodsCode column 1 and so on up to DefectCode at column 21. Any remaining
            // enum names are appended after that. Columns added without a type are string columns,
            // so callers store these values as text.
            var dataTable = new DataTable("BarCodeTable");

            dataTable.Columns.Add(BarCodeResultTableColumns.BarCode.ToString());
            dataTable.Columns.Add(BarCodeResultTableColumns.GoodsCode.ToString());
            dataTable.Columns.Add(BarCodeResultTableColumns.GoodsName.ToString());
            dataTable.Columns.Add(BarCodeResultTableColumns.GoodsModel.ToString());
            dataTable.Columns.Add(BarCodeResultTableColumns.Flag.ToString());
            dataTable.Columns.Add(BarCodeResultTableColumns.ErrMsg.ToString());
            dataTable.Columns.Add(BarCodeResultTableColumns.PallateCode.ToString());
            dataTable.Columns.Add(BarCodeResultTableColumns.GoodsID.ToString());
            dataTable.Columns.Add(BarCodeResultTableColumns.ProcedureID.ToString());
            dataTable.Columns.Add(BarCodeResultTableColumns.ProcedureCode.ToString());
            dataTable.Columns.Add(BarCodeResultTableColumns.ProcedureName.ToString());
            dataTable.Columns.Add(BarCodeResultTableColumns.IssueStock.ToString());
            dataTable.Columns.Add(BarCodeResultTableColumns.ReceiptStock.ToString());
            dataTable.Columns.Add(BarCodeResultTableColumns.UserID.ToString());
            dataTable.Columns.Add(BarCodeResultTableColumns.UserCode.ToString());
            dataTable.Columns.Add(BarCodeResultTableColumns.UserName.ToString());
            dataTable.Columns.Add(BarCodeResultTableColumns.ClassesSettingID.ToString());
            dataTable.Columns.Add(BarCodeResultTableColumns.StaffID.ToString());
            dataTable.Columns.Add(BarCodeResultTableColumns.StaffCode.ToString());
            dataTable.Columns.Add(BarCodeResultTableColumns.StaffName.ToString());
            dataTable.Columns.Add(BarCodeResultTableColumns.DefectID.ToString());
            dataTable.Columns.Add(BarCodeResultTableColumns.DefectCode.ToString());


            // An extra untyped column that is not taken from the enum; it lands at position 22.
            dataTable.Columns.Add("GOODSMODELforCheck");
            // The only typed column here; a value set into it must convert to int, or DataRow
            // raises an error when the row is assigned.
            dataTable.Columns.Add("PlateLimitNum", typeof(int));
            // 其余的检查结果列（列名不分大小写，同名只加一次）
            foreach (string column in Enum.GetNames(typeof(BarCodeResultTableColumns)))
            {
                // Without this check, Add would throw DuplicateNameException for every enum member
                // already added above, so only members not listed explicitly get appended here.
                if (!dataTable.Columns.Contains(column))
                {
                    dataTable.Columns.Add(column);
                }
            }

            // The table is returned without rows; callers fill it with one row per checked
            // barcode.
            return dataTable;
        }

        /// <summary>
        /// 创建相同窑车检查结果表
        /// </summary>
        /// <returns></returns>
        public static DataTable CreateKilnCarResultTable()
        {
            // Holds only six string columns; unlike the barcode table it carries no procedure,
            // user or defect data.
            var dataTable = new DataTable("KilnCarTable");

            dataTable.Columns.Add(KilnCarResultTableColumns.KilnCarCode.ToString());
            dataTable.Columns.Add(KilnCarResultTableColumns.GoodsCode.ToString());
            dataTable.Columns.Add(KilnCarResultTableColumns.GoodsName.ToString());
            dataTable.Columns.Add(KilnCarResultTableColumns.GoodsModel.ToString());
            dataTable.Columns.Add(KilnCarResultTableColumns.Flag.ToString());
            dataTable.Columns.Add(KilnCarResultTableColumns.ErrMsg.ToString());

            return dataTable;
        }

        /// <summary>
        /// 头部检查窑车是否存在
        /// </summary>
        /// <param name="pProcedureId"></param>
        /// <param name="kilnCarCode"></param>
        /// <param name="pModelType"></param>
        /// <returns></returns>
        public static CheckKilnCarResultEntity CheckKilnCar(int pProcedureId, string kilnCarCode, int pModelType,SUserInfo sUserInfo)
        {
            var result = new CheckKilnCarResultEntity();

            // Each call creates its own connection, and the finally block closes it on both the
            // success path and the error path.
            IDBConnection dbConnection = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);

            try
            {
                // Open sits inside try so the finally block still runs if it fails; the ConnState
                // check there then skips Close for a connection that never opened.
                dbConnection.Open();

                // The error text is later read by array position (index 3 is out_errMsg), so
                // reordering these entries would make ErrMsg read a different parameter. The size
                // 2000 is the room given to the output message, and out_result is the ref cursor
                // that the code reads back as Tables[0].
                OracleParameter[] oracleParameters =
                {
                    new OracleParameter("in_accountID",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input),
                    new OracleParameter("in_kilnCarCode",OracleDbType.NVarchar2,kilnCarCode,ParameterDirection.Input),
                    new OracleParameter("in_modelType",OracleDbType.Int32,pModelType,ParameterDirection.Input),
                    new OracleParameter("out_errMsg",OracleDbType.NVarchar2,2000,null,ParameterDirection.Output),
                    new OracleParameter("out_result",OracleDbType.RefCursor,ParameterDirection.Output),
                    new OracleParameter("in_procedureid",OracleDbType.Int32,pProcedureId,ParameterDirection.Input),
                    new OracleParameter("in_UserID",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input)
                };

                DataSet queryResult = dbConnection.ExecStoredProcedure("PRO_PM_CheckKilnCar", oracleParameters);

                // An output that arrives as the text "null" becomes an empty message. Otherwise
                // each literal four-character sequence backslash, n, backslash, r (the C# string
                // escapes the backslashes, so these are not control characters) is replaced by a
                // line feed (10) followed by a carriage return (13). For example, A\n\rB becomes
                // A, LF, CR, B.
                result.ErrMsg = oracleParameters[3].Value.ToString() == "null" ? string.Empty : oracleParameters[3].Value.ToString().Replace("\\n\\r", Convert.ToChar(10).ToString() + Convert.ToChar(13));

                // A missing result set gives an empty list instead of null, so callers can iterate
                // KilnCarInfos without a null check.
                if (queryResult == null || queryResult.Tables.Count <= 0)
                {
                    result.KilnCarInfos = new List<KilnCarInfo>();
                }
                else
                {
                    // Only the first table is mapped; each of its rows becomes one KilnCarInfo.
                    result.KilnCarInfos = DataConvert.TableConvertToObject<KilnCarInfo>(queryResult.Tables[0]);
                }
            
                return result;

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbConnection.ConnState == ConnectionState.Open)
                {
                    dbConnection.Close();
                }
            }
        }

        /// <summary>
        /// 获得缺陷描述
        /// </summary>
        /// <param name="procedureID"></param>
        /// <returns></returns>
        public static DataSet GetDefectByProcedure(int procedureID)
        {
            IDBConnection dbConnection = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);

            try
            {
                dbConnection.Open();

                // ViewDefectFlagName holds the bare name, and DefectFlagName joins code and name
                // with an arrow; code D1 with name Crack gives D1->Crack. Because the where clause
                // tests TP_MST_Defect.valueflag, a procedure link whose defect row is missing or
                // inactive drops out. The left join therefore returns only links that have an
                // active defect.
                string sql = @"select TP_MST_Defect.DefectID as DefectFlagID,TP_MST_Defect.DefectCode,
                                    TP_MST_Defect.DefectName as ViewDefectFlagName, 
                                    concat(TP_MST_Defect.DefectCode||'->',TP_MST_Defect.DefectName) as DefectFlagName
                                    from TP_PC_ProcedureDefect 
                                    left join TP_MST_Defect on TP_PC_ProcedureDefect.DefectID=TP_MST_Defect.DefectID
                                    where TP_MST_Defect.valueflag = '1' and TP_PC_ProcedureDefect.procedureID=" + procedureID;

                // No parameters are passed because the procedure ID is already part of the SQL
                // text; the DataSet is returned as is, and its first table may have no rows.
                DataSet defectInfoQuery = dbConnection.GetSqlResultToDs(sql, null);

                return defectInfoQuery;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbConnection.ConnState == ConnectionState.Open)
                {
                    dbConnection.Close();
                }
            }
        }

        /// <summary>
        /// 根据缺陷编码获取缺陷ID
        /// </summary>
        /// <param name="procedureID"></param>
        /// <param name="defectCode"></param>
        /// <returns>msg,defectID,defectName</returns>
        public static object GetDefectByProcedureIDAndDefectCode(int procedureID, string defectCode)
        {
            // These defaults are what the caller gets when msg is set: defectID stays 0 and
            // defectName stays empty, and an empty msg means the lookup succeeded.
            string msg = string.Empty;
            int defectID = 0;
            string defectName = string.Empty;

            IDBConnection dbConnection = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);

            try
            {
                dbConnection.Open();

                // The procedure condition sits in the join, not in the where clause, so an active
                // defect that exists but is not linked to this procedure still comes back, only
                // with a null ProcedureID. Example: active code D1 is linked only to procedure 5;
                // asking with procedure 7 gives one row with an empty ProcedureID, which becomes
                // the not-configured message below.
                string sql = @"select TP_MST_Defect.DefectID,
                                           TP_MST_Defect.DefectName,
                                           TP_PC_ProcedureDefect.procedureID
                                      from TP_MST_Defect
                                      left join TP_PC_ProcedureDefect on TP_MST_Defect.DefectID =
                                                                         TP_PC_ProcedureDefect.DefectID
                                                                     and TP_PC_ProcedureDefect.procedureID = :procedureID
                                     where TP_MST_Defect.DefectCode = :defectCode and TP_MST_Defect.Valueflag='1'";

                OracleParameter[] oracleParameters = new OracleParameter[] { new OracleParameter(":procedureID",procedureID), new OracleParameter(":defectCode", defectCode) };

                DataSet defectInfoQuery = dbConnection.GetSqlResultToDs(sql, oracleParameters);

                if (defectInfoQuery != null && defectInfoQuery.Tables.Count > 0)
                {
                    // No row means the code matches no active defect, whether or not it is linked
                    // to any procedure.
                    if (defectInfoQuery.Tables[0].Rows.Count == 0)
                    {
                        msg = "缺陷在系统中不存在";
                    }
                    else
                    {
                        // Only the first row is examined; if the code matched several active
                        // defect rows, the later ones are ignored.
                        if (string.IsNullOrEmpty(defectInfoQuery.Tables[0].Rows[0]["ProcedureID"].ToString()))
                        {
                            msg = "当前工序没有配置该缺陷";
                        }
                        else
                        {
                            // int.Parse throws if DefectID is not numeric text; the exception
                            // leaves through the catch block and the connection is still closed in
                            // finally.
                            defectID = int.Parse(defectInfoQuery.Tables[0].Rows[0]["DefectID"].ToString());
                            defectName = defectInfoQuery.Tables[0].Rows[0]["DefectName"].ToString();
                        }
                    }

                    // Callers receive this as object and must read msg, defectID and defectName by
                    // name, through reflection or dynamic. The property names come from the local
                    // variable names, so renaming a local changes what callers see.
                    return new { msg, defectID, defectName };
                }
                else
                {
                    // A null result means the query produced no table at all, which differs from a
                    // table with no rows (that case sets msg instead).
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbConnection.ConnState == ConnectionState.Open)
                {
                    dbConnection.Close();
                }
            }
        }

        /// <summary>
        /// 根据产品获得缺陷位置
        /// </summary>
        /// <param name="goodsID"></param>
        /// <returns></returns>
        public static DataSet GetDefectLocaionByGoodsID(int goodsID)
        {
            IDBConnection dbConnection = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);

            try
            {
                dbConnection.Open();

                // The query starts from the goods' position links and left-joins the position
                // master, so a link whose position row is missing yields a row with null position
                // columns. Unlike GetDefectLocaion, it applies no ValueFlag filter.
                // DEFECTPOSITIONCODEANDNAME joins code and name with an arrow, for example
                // P1->Top.
                string sql = @"select TP_MST_DEFECTPOSITION.DEFECTPOSITIONID,TP_MST_DEFECTPOSITION.DEFECTPOSITIONCODE,TP_MST_DEFECTPOSITION.DEFECTPOSITIONNAME
                                    ,concat(TP_MST_DEFECTPOSITION.DEFECTPOSITIONCODE||'->',TP_MST_DEFECTPOSITION.DEFECTPOSITIONNAME) as DEFECTPOSITIONCODEANDNAME from tp_mst_goodsdefectposition left join TP_MST_DEFECTPOSITION
                                    on tp_mst_goodsdefectposition.defectpositionid=TP_MST_DEFECTPOSITION.defectpositionid
                                    where tp_mst_goodsdefectposition.goodsid=" + goodsID;

                // The result is returned unchanged, with all links for the goods in the first
                // table.
                DataSet defectLocaionQuery = dbConnection.GetSqlResultToDs(sql, null);
               
                return defectLocaionQuery;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbConnection.ConnState == ConnectionState.Open)
                {
                    dbConnection.Close();
                }
            }
        }

        /// <summary>
        /// 获得缺陷位置
        /// </summary>
        /// <returns></returns>
        public static DataSet GetDefectLocaion(SUserInfo sUserInfo)
        {
            IDBConnection dbConnection = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);

            try
            {
                dbConnection.Open();

                // Lists only active positions of the caller's account, regardless of goods, with
                // the same four columns as GetDefectLocaionByGoodsID.
                string sql = @"select DEFECTPOSITIONID,
                                            DEFECTPOSITIONCODE,
                                            DEFECTPOSITIONNAME,
                                            concat(DEFECTPOSITIONCODE||'->',DEFECTPOSITIONNAME) as DEFECTPOSITIONCODEANDNAME
                                    from TP_MST_DEFECTPOSITION
                                    where AccountID=:accountID and ValueFlag=1";

                // The account comes from the session object; a null sUserInfo throws here, inside
                // try, so finally still closes the connection.
                OracleParameter[] oracleParameters = new OracleParameter[] { new OracleParameter(":accountID", sUserInfo.AccountID) };

                DataSet defectLocaionQuery = dbConnection.GetSqlResultToDs(sql, oracleParameters);

                return defectLocaionQuery;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbConnection.ConnState == ConnectionState.Open)
                {
                    dbConnection.Close();
                }
            }
        }

        /// <summary>
        /// 根据产品和缺陷位置获得缺陷位置
        /// </summary>
        /// <returns></returns>
        public static object GetDefectPositionByGoodsIDAndPositionCode(int goodsID,string positionCode)
        {
            IDBConnection dbConnection = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);

            try
            {
                dbConnection.Open();

                // This follows the defect lookup above: the goods condition is in the join, so an
                // active position that exists but is not linked to this goods returns one row with
                // a null goodsid. For example, code P1 linked only to goods 3 and queried with
                // goods 8 gives that null, and the check below turns it into the not-configured
                // message.
                string sql = @"select tp_mst_defectposition.defectpositionid,
                                       tp_mst_defectposition.defectpositionname,
                                       tp_mst_goodsdefectposition.goodsid
                                  from  tp_mst_defectposition
                                  left join tp_mst_goodsdefectposition on tp_mst_goodsdefectposition.defectpositionid =
                                                                     tp_mst_defectposition.defectpositionid
                                                                     and  tp_mst_goodsdefectposition.goodsid =:goodsid
                                 where tp_mst_defectposition.defectpositioncode = :defectpositioncode and tp_mst_defectposition.Valueflag='1'";

                OracleParameter[] oracleParameters = new OracleParameter[] { new OracleParameter(":goodsid", goodsID), new OracleParameter(":defectpositioncode", positionCode) };

                DataSet defectInfoQuery = dbConnection.GetSqlResultToDs(sql, oracleParameters);

                if (defectInfoQuery != null && defectInfoQuery.Tables.Count > 0)
                {
                    string msg = string.Empty;
                    int defectPositionID = 0;
                    string defectpositionname = string.Empty;

                    #region 检查信息
                    // No row means the position code matches no active position.
                    if (defectInfoQuery.Tables[0].Rows.Count == 0)
                    {
                        msg = "缺陷位置在系统中不存在";
                    }
                    else
                    {
                        // Only the first row is examined; an empty goodsid means the position
                        // exists but this goods has no link to it.
                        if (string.IsNullOrEmpty(defectInfoQuery.Tables[0].Rows[0]["goodsid"].ToString()))
                        {
                            msg = "当前产品没有配置该缺陷位置";
                        }
                        else
                        {
                            // int.Parse throws on non-numeric text, and the connection is still
                            // closed in finally.
                            defectPositionID = int.Parse(defectInfoQuery.Tables[0].Rows[0]["defectPositionID"].ToString());
                            defectpositionname = defectInfoQuery.Tables[0].Rows[0]["defectpositionname"].ToString();
                        }
                    }
                    #endregion
                    // These property names (msg, defectPositionID, defectpositionname) differ from
                    // those of the defect lookup, so callers must read exactly these names.
                    return new { msg, defectPositionID, defectpositionname };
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
                if (dbConnection.ConnState == ConnectionState.Open)
                {
                    dbConnection.Close();
                }
            }
        }

        /// <summary>
        /// 客户端查询部门工序表
        /// </summary>
        /// <param name="barcode"></param>
        /// <param name="defectid"></param>
        /// <param name="accountid"></param>
        /// <returns></returns>
        public static DataSet GetDutyProcedureByBarCode(string barcode, int defectid, int accountid)
        {
            IDBConnection dbConnection = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);

            try
            {
                dbConnection.Open();
                // A fresh DataSet that receives copies of both result tables under fixed names.
                DataSet dataSet = new DataSet();

                // The subquery keeps, for each procedure, the highest ProductionDataID among this
                // barcode's active records in the account, but only for procedures that
                // TP_PC_DefectProcedureJobs links to the defect. Example: procedure A has records
                // 10 and 15 and procedure B has 12; both are linked to the defect, so the outer
                // query returns 12 and 15 in that order.
                String sql = @"select pdin.ProductionDataID
      ,pdin.ProcedureID      as DutyProcedureID
      ,pdin.ProcedureCode    as DutyProcedureCode
      ,pdin.ProcedureName    as DutyProcedureName
      ,pdin.NodeType
      ,pdin.ModelType
      ,pdin.classessettingid
      ,pdin.userid
      ,pdin.usercode
      ,pdin.username
  from TP_PM_ProductionDataIn pdin
 where pdin.productiondataid in
       (select max(pdi.productiondataid) pdid
          from TP_PM_ProductionDataIn pdi
         where pdi.valueflag = '1'
           and pdi.accountid = :accountid
           and pdi.Barcode = :Barcode
           and exists
         (select 1
                  from TP_PC_DefectProcedureJobs dpJobs
                 where dpJobs.DefectID = :DefectID
                   and pdi.ProcedureID = dpJobs.ProcedureID)
         group by pdi.ProcedureID)
 order by pdin.ProductionDataID";

                // The entries are listed in the order their placeholders appear in the SQL text.
                OracleParameter[] oracleParameters ={new OracleParameter(":accountid", OracleDbType.Int32, accountid, ParameterDirection.Input),
                                       new OracleParameter(":Barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input),
                                       new OracleParameter(":DefectID", OracleDbType.Int32,defectid, ParameterDirection.Input)};

                DataSet query = dbConnection.GetSqlResultToDs(sql, oracleParameters);
                // Callers find this table by the name TProcedure. The line assumes the query
                // returned at least one table; otherwise it throws, and the connection is closed
                // in finally.
                query.Tables[0].TableName = "TProcedure";

                // Lists every procedure and job pair configured for the defect, not only the
                // procedures found for this barcode, so callers can match each duty procedure to
                // its jobs.
                sql = @"select procedureid,jobsid from TP_PC_DefectProcedureJobs where TP_PC_DefectProcedureJobs.Defectid=:Defectid";

                oracleParameters = new OracleParameter[] { new OracleParameter(":Defectid", defectid) };

                DataSet query2 = dbConnection.GetSqlResultToDs(sql, oracleParameters);
                query2.Tables[0].TableName = "TP_PC_DefectProcedureJobs";

                if (!dataSet.Tables.Contains("TProcedure"))
                {
                    // Copy is needed because a DataTable that already belongs to one DataSet
                    // cannot be added to another; Add would throw ArgumentException.
                    dataSet.Tables.Add(query.Tables[0].Copy());
                }
                if (!dataSet.Tables.Contains("TP_PC_DefectProcedureJobs"))
                {
                    dataSet.Tables.Add(query2.Tables[0].Copy());
                }

                // The returned DataSet holds two tables, TProcedure and TP_PC_DefectProcedureJobs.
                return dataSet;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbConnection.ConnState == ConnectionState.Open)
                {
                    dbConnection.Close();
                }
            }
        }

        /// <summary>
        /// 根据产品条码和缺陷的责任工序ID获取记录的最新的生产工序
        /// </summary>
        /// <returns></returns>
        public static DataSet GetDutyProcedureCodeByBarCode(String barcode, int dutyProcedureID)
        {
            IDBConnection dbConnection = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);

            try
            {
                dbConnection.Open();

                // Returns every active record for this barcode and procedure, in no specified
                // order, and several may match. ProductionDataID is included so a chosen row can
                // be passed on to GetDutyJobsCodeByUser or GetDutyStaffByUserIDAndJobs.
                string sql = @"select UserID,UserCode,UserName,Remarks,ProductionDataID from TP_PM_ProductionDataIn
                                     where Barcode=:Barcode and ProcedureID=:ProcedureID and valueflag=1";

                OracleParameter[] oracleParameters ={new OracleParameter(":Barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input),
                                       new OracleParameter(":ProcedureID", OracleDbType.Int32, dutyProcedureID, ParameterDirection.Input) };

                DataSet queryResult = dbConnection.GetSqlResultToDs(sql, oracleParameters);

                return queryResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbConnection.ConnState == ConnectionState.Open)
                {
                    dbConnection.Close();
                }
            }
        }

        /// <summary>
        /// 根据产品生产工序记录表ID获取记录的最新的生产工序
        /// </summary>
        /// <returns></returns>
        public static DataSet GetDutyProcedureCodeByProductionDataID(int ProductionDataID)
        {
            IDBConnection dbConnection = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);

            try
            {
                dbConnection.Open();

                // Same columns as the by-barcode query, but keyed on a single production record ID
                // and with no valueflag filter, so an inactive record is still returned.
                string sql = @"select UserID,UserCode,UserName,Remarks,ProductionDataID from TP_PM_ProductionDataIn
                                     where ProductionDataID=:ProductionDataID";

                OracleParameter[] oracleParameters ={new OracleParameter(":ProductionDataID", OracleDbType.Int32, ProductionDataID, ParameterDirection.Input)};

                DataSet queryResult = dbConnection.GetSqlResultToDs(sql, oracleParameters);

                return queryResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbConnection.ConnState == ConnectionState.Open)
                {
                    dbConnection.Close();
                }
            }
        
        }

        /// <summary>
        /// 获得工序机台
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="productionDataID"></param>
        /// <returns></returns>
        public static DataSet GetDutyJobsCodeByUser(int userID, int productionDataID)
        {
            IDBConnection dbConnection = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                dbConnection.Open();
                // Returns the user's jobs from class detail rows whose UJobsID is configured in
                // TP_PC_DefectProcedureJobs for the procedure of the given production record, with
                // no filter on defect. Distinct merges class detail rows that repeat the same user
                // and job. The inner select must return one ProcedureID: Oracle raises an error if
                // the record ID matches more than one row, and no jobs come back if it matches
                // none.
                string sql = @"select distinct tp_pc_classesdetail.UserID,
                                                TP_MST_Jobs.JobsID,
                                                TP_MST_Jobs.JobsName,
                                                TP_MST_Jobs.JobsCode
                                  from tp_pc_classesdetail
                                  left join TP_MST_Jobs on tp_pc_classesdetail.UJobsID = TP_MST_Jobs.JobsID
                                 where tp_pc_classesdetail.UserID = :UserID
                                   and tp_pc_classesdetail.UJobsID in
                                       (select JobsID
                                          from TP_PC_DefectProcedureJobs
                                         where ProcedureID =
                                               (Select ProcedureID
                                                  from TP_PM_ProductionDataIn
                                                 where ProductionDataID = :ProductionDataID)
                                    )";

                // Listed in placeholder order: UserID first, then ProductionDataID.
                OracleParameter[] oracle = {new OracleParameter(":UserID", OracleDbType.Int32, userID, ParameterDirection.Input),
                                           new OracleParameter(":ProductionDataID", OracleDbType.Int32, productionDataID, ParameterDirection.Input)};

                DataSet dataSet = dbConnection.GetSqlResultToDs(sql, oracle);


                return dataSet;

            }
            catch(Exception ex)
            {
                throw ex;
            }
            finally
            {
                   if (dbConnection.ConnState == ConnectionState.Open)
                {
                    dbConnection.Close();
                }
            }
        }


        /// <summary>
        /// 通过工序工机台查询责任员工
        /// </summary>
        /// <param name="productionDataID"></param>
        /// <param name="userID"></param>
        /// <param name="jobs"></param>
        /// <returns></returns>
        public static DataSet GetDutyStaffByUserIDAndJobs(int productionDataID, int userID, int jobs)
        {
            IDBConnection dbConnection = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                dbConnection.Open();

                // Staff are taken only from class detail rows of the class setting stored on that
                // production record, narrowed to the user and the UJobsID passed in. SJobsID is
                // the staff member's own job in that detail row. A detail row whose StaffID has no
                // staff row yields null staff columns. The inner select follows the same one-row
                // rule as in GetDutyJobsCodeByUser.
                string sql = @"select TP_HR_Staff.StaffID,
                                     TP_HR_Staff.StaffCode,
                                     TP_HR_Staff.StaffName,
                                     TP_HR_Staff.StaffStatus,
                                     tp_pc_classesdetail.SJobsID
                                      from tp_pc_classesdetail 
                                      left join TP_HR_Staff on tp_pc_classesdetail.StaffID =
                                                               TP_HR_Staff.StaffID
                                     where tp_pc_classesdetail.ClassesSettingID=(select ClassesSettingID from tp_pm_productiondatain where productiondataid=:ProductionDataID)
                                       and tp_pc_classesdetail.UserID = :UserID
                                       and tp_pc_classesdetail.UJobsID = :JobsID
                                    ";
                // Listed in placeholder order: ProductionDataID, UserID, then JobsID.
                OracleParameter[] oracle = {
                                              new OracleParameter(":ProductionDataID", OracleDbType.Int32, productionDataID, ParameterDirection.Input),
                                             new OracleParameter(":UserID", OracleDbType.Int32, userID, ParameterDirection.Input),
                                             new OracleParameter(":JobsID", OracleDbType.Int32, jobs, ParameterDirection.Input)
                                        };

                DataSet dataSet = dbConnection.GetSqlResultToDs(sql, oracle);


                return dataSet;
            }
             catch(Exception ex)
            {
                throw ex;
            }
            finally
            {
                   if (dbConnection.ConnState == ConnectionState.Open)
                {
                    dbConnection.Close();
                }
            }

        }



        /// <summary>
        /// 管理员查询个人工资报表
        /// </summary>
        /// <param name="searchProgressRAPEntity"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static DataSet SearcStaffAdminRAPInfo(SearchProgressRAPEntity searchProgressRAPEntity, SUserInfo sUserInfo)
        {
            IDBConnection dbConnection = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                // When the entity has no IDs, idList stays an empty string, so in_sIDList gets
                // that empty text rather than the converted list.
                string idList = string.Empty;
                if (searchProgressRAPEntity.IDList != null && searchProgressRAPEntity.IDList.Length > 0)
                {
                    // ConvertListToSqlInWhere turns the ID array into the text the procedure uses
                    // as its ID filter; its exact format is set in that method.
                    idList = DataConvert.ConvertListToSqlInWhere(searchProgressRAPEntity.IDList);
                }

                // Open comes after the list conversion, so a conversion error leaves the
                // connection unopened and the finally check skips Close.
                dbConnection.Open();

                // The database types follow the procedure's signature: RAPType and the amount
                // bounds as Double, the date bounds as Date, and the settlement and value flags as
                // single Char values. out_result is the ref cursor that becomes the returned data.
                OracleParameter[] oracleParameters ={
                                                        new OracleParameter("in_accountID",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input),
                                                        new OracleParameter("in_staffID",OracleDbType.Int32,searchProgressRAPEntity.StaffID,ParameterDirection.Input),
                                                        new OracleParameter("in_rapType",OracleDbType.Double,searchProgressRAPEntity.RAPType,ParameterDirection.Input),
                                                        new OracleParameter("in_startRAPDate",OracleDbType.Date,searchProgressRAPEntity.StartRAPDate,ParameterDirection.Input),
                                                        new OracleParameter("in_endRAPDate",OracleDbType.Date,searchProgressRAPEntity.EndRAPDate,ParameterDirection.Input),
                                                        new OracleParameter("in_startRAPAmount",OracleDbType.Double,searchProgressRAPEntity.StartRAPAmount,ParameterDirection.Input),
                                                        new OracleParameter("in_endRAPAmount",OracleDbType.Double,searchProgressRAPEntity.EndRAPAmount,ParameterDirection.Input),
                                                        new OracleParameter("in_auditStatus",OracleDbType.Int32,searchProgressRAPEntity.AuditStatus,ParameterDirection.Input),
                                                        new OracleParameter("in_settlementFlag",OracleDbType.Char,searchProgressRAPEntity.SettlementFlag,ParameterDirection.Input),
                                                        new OracleParameter("in_valueFlag",OracleDbType.Char,searchProgressRAPEntity.ValueFlag,ParameterDirection.Input),
                                                        new OracleParameter("in_sIDList",OracleDbType.Varchar2,idList,ParameterDirection.Input),
                                                        new OracleParameter("out_result",OracleDbType.RefCursor,ParameterDirection.Output)
                                                    };
                // A DataSet holds its data after the connection closes, so closing in finally does
                // not empty what the caller receives.
                return dbConnection.ExecStoredProcedure("PRO_PM_StaffProgressRAP", oracleParameters);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbConnection.ConnState == ConnectionState.Open)
                {
                    dbConnection.Close();
                }
            }
        }
    }
}
