/*
 * Adds Oracle data-access routines to PMModuleLogicDAL for taking a barcode out of its production
 * record and for PDA barcode checks at a procedure. The two removal methods run in a transaction
 * the caller supplies and never commit it. They soft-delete rows by setting ValueFlag to 0 and
 * stamping UpdateUserID, then return a warning text when no row changed, or null otherwise.
 * AddCheckBarcodePDA owns its own transaction: it picks a check routine by the procedure's
 * ModelType, commits only when that routine returns an empty message, and disconnects when done.
 * CheckDryRepairBarcode wraps a stored procedure and unpacks its output parameters.
 */
namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
	using System;
	using System.Linq;
	using System.Data;
	using Brisalin.LANLEVO.PRD.Basics.BaseResources;
	using Brisalin.LANLEVO.PRD.Service.CommonModuleLogic;
	using Brisalin.LANLEVO.PRD.Basics.DataAccess;
	using Brisalin.LANLEVO.PRD.WCF.DataModels;
	using Brisalin.LANLEVO.PRD.Service.DataModels;


	using Oracle.DataAccess.Client;

	public partial class PMModuleLogicDAL
	{

		#region 报缺品移出
		/// <summary>
		/// 【报缺移出】
		/// </summary>
		/// <param name="oracleTrConn"></param>
		/// <returns></returns>
        public static string DeleteSubstandardToOtherByID(IDBTransaction oracleTrConn, int productionDataID, string barcode, SUserInfo sUserInfo)
		{
			// Running total of rows affected by every statement below; only its zero or non-zero
			// state is used, to tell whether anything was saved.
			int retVal = 0;

			// Nothing is committed or rolled back here; the caller's transaction decides whether
			// all these changes persist together.
			try
			{

				// The subqueries here and in sql3 and sql4 select defect IDs without filtering on
				// ValueFlag, so they still find the defects after sql2 has flagged them.
				String sql = @"update TP_PM_DefectMissedResponsible set ValueFlag=0, UpdateUserID=:UpdateUserID
                                   where TP_PM_DefectMissedResponsible.Productiondefectid in
                                   (
                                    select ProductionDefectID from TP_PM_Defect where TP_PM_Defect.Productiondataid=:ProductionDataID
                                   )";
				// Soft-deletes the production-data row itself, keyed directly by the
				// ProductionDataID argument.
				String sql1 = @"update  TP_PM_ProductionDataIn  set ValueFlag=0, UpdateUserID=:UpdateUserID
                                    where 
                                    TP_PM_ProductionDataIn.Productiondataid=:ProductionDataID
                                    ";
				String sql2 = @"update TP_PM_Defect set ValueFlag=0, UpdateUserID=:UpdateUserID
                                   where TP_PM_Defect.Productiondataid =:ProductionDataID";
				// Child tables of TP_PM_Defect are reached through the defect's
				// ProductionDefectID, not through ProductionDataID directly.
				String sql3 = @"update TP_PM_DefectResponsible set ValueFlag=0, UpdateUserID=:UpdateUserID
                                   where TP_PM_DefectResponsible.Productiondefectid in
                                   (
                                    select ProductionDefectID from TP_PM_Defect where TP_PM_Defect.Productiondataid=:ProductionDataID
                                   )";
				String sql4 = @"update  TP_PM_DefectImage set ValueFlag=0, UpdateUserID=:UpdateUserID
                                   where TP_PM_DefectImage.Productiondefectid in
                                   (
                                    select ProductionDefectID from TP_PM_Defect where TP_PM_Defect.Productiondataid=:ProductionDataID
                                     )";

                // Only the newest scrap record for the barcode is flagged, the one with the
                // highest ScrapProductID; older scrap rows for the same barcode keep their
                // ValueFlag. If none exists, max returns NULL and no row matches.
                String sql5 = @"update  TP_PM_ScrapProduct set ValueFlag=0, UpdateUserID=:UpdateUserID  where ScrapProductID=(
                                            select max(ScrapProductID) from TP_PM_ScrapProduct where barcode=:barcode)";

				// Existence probe used to decide whether the trash copy must be restored into
				// TP_PM_InProduction.
				string selectSql = @"select 1 from tp_pm_inproduction where barcode = :barcode ";

				// Copies the barcode's rows from TP_PM_InProductionTrash back into
				// TP_PM_InProduction column for column, so the restored row keeps its original
				// values.
				string insertSQL = @"insert into TP_PM_InProduction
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
                                        UpdateTime,
                                        UpdateUserID,
                                        OPTimeStamp,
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
                                        CreateUserID,
                                        UpdateTime,
                                        UpdateUserID,
                                        OPTimeStamp,
                                        SpecialRepairflag,
                                        FlowProcedureID,
                                        FlowProcedureTime,
                                        ProcedureID,
                                        ProcedureTime,
                                        ProductionDataID,
                                        logoid, ISREWORKFLAG, SEMICHECKID
                                        from TP_PM_InProductionTrash
                                        where barcode=:barcode
                                    ";
				// Runs after the restore so the trash rows are removed only once their data has
				// been copied or found already present.
				string deleteTrashSQL = @"delete from   TP_PM_InProductionTrash where barcode=:barcode";

				// Shared by the five ProductionDataID-based updates.
				IDataParameter[] parameters = {
                    new OracleParameter(":ProductionDataID",OracleDbType.Decimal,productionDataID,ParameterDirection.Input),
                    new OracleParameter(":UpdateUserID", OracleDbType.Decimal, sUserInfo.UserID, ParameterDirection.Input)
				 };

                // Used only by the scrap-record update, which is keyed by barcode instead of
                // ProductionDataID.
                IDataParameter[] parameters1 = {
                    new OracleParameter(":barcode",OracleDbType.NVarchar2,barcode,ParameterDirection.Input),
                    new OracleParameter(":UpdateUserID", OracleDbType.Decimal, sUserInfo.UserID, ParameterDirection.Input)
				 };

                // Barcode-only parameter set for the existence check, the restore insert and the
                // trash delete.
                IDataParameter[] parameters2 = {
					new OracleParameter(":barcode",OracleDbType.NVarchar2,barcode,ParameterDirection.Input)
				 };

				// Images, responsibles and missed responsibles are flagged along with the defects
				// themselves, so no active child row is left for a removed defect.
				retVal += oracleTrConn.ExecuteNonQuery(sql4, parameters);
				retVal += oracleTrConn.ExecuteNonQuery(sql3, parameters);
				retVal += oracleTrConn.ExecuteNonQuery(sql2, parameters);
				retVal += oracleTrConn.ExecuteNonQuery(sql1, parameters);
				retVal += oracleTrConn.ExecuteNonQuery(sql, parameters);
                // Row counts from here are added to the same total, so a barcode with a scrap
                // record counts as saved even if it had no defect rows.
                retVal += oracleTrConn.ExecuteNonQuery(sql5, parameters1);

				DataSet ds = oracleTrConn.GetSqlResultToDs(selectSql, parameters2);
				// The insert runs only when the query returns an empty first table, so an existing
				// in-production row for the barcode is never duplicated.
				if (ds != null && ds.Tables[0].Rows.Count == 0)
				{
					retVal += oracleTrConn.ExecuteNonQuery(insertSQL, parameters2);
				}

				// Executes whether or not the insert ran; when the row already existed in
				// production, the trash copy is dropped without being copied.
				retVal += oracleTrConn.ExecuteNonQuery(deleteTrashSQL, parameters2);

				// Zero means no statement touched any row, e.g. an unknown ProductionDataID and a
				// barcode with no scrap, trash or production rows.
				if (retVal == 0)
				{
					// Fills the shared warning template with the words for barcode and save.
					return string.Format(Messages.MSG_CMN_W001,
                        "条码", "保存");
				}
				// Null signals success to the caller.
				return null;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// 【BS_普通转移出】
		/// </summary>
		/// <param name="oracleTrConn"></param>
		/// <returns></returns>
		public static string DeleteNormalToOtherByID(IDBTransaction oracleTrConn, int productionDataID, string barcode, SUserInfo sUserInfo)
		{
			// Same counter as in the defect removal: zero across all five updates yields the
			// warning text.
			int retVal = 0;

			try
			{
				// Same soft-delete statements as the defect removal, but without the scrap-record
				// update and the restore from the trash table.
				String sql = @"update TP_PM_DefectMissedResponsible set ValueFlag=0, UpdateUserID=:UpdateUserID
                                   where TP_PM_DefectMissedResponsible.Productiondefectid in
                                   (
                                    select ProductionDefectID from TP_PM_Defect where TP_PM_Defect.Productiondataid=:ProductionDataID
                                   )";
				String sql1 = @"update  TP_PM_ProductionDataIn  set ValueFlag=0, UpdateUserID=:UpdateUserID
                                    where 
                                    TP_PM_ProductionDataIn.Productiondataid=:ProductionDataID
                                    ";
				String sql2 = @"update TP_PM_Defect set ValueFlag=0, UpdateUserID=:UpdateUserID
                                   where TP_PM_Defect.Productiondataid =:ProductionDataID";
				String sql3 = @"update TP_PM_DefectResponsible set ValueFlag=0, UpdateUserID=:UpdateUserID
                                   where TP_PM_DefectResponsible.Productiondefectid in
                                   (
                                    select ProductionDefectID from TP_PM_Defect where TP_PM_Defect.Productiondataid=:ProductionDataID
                                   )";
				String sql4 = @"update  TP_PM_DefectImage set ValueFlag=0, UpdateUserID=:UpdateUserID
                                   where TP_PM_DefectImage.Productiondefectid in
                                   (
                                    select ProductionDefectID from TP_PM_Defect where TP_PM_Defect.Productiondataid=:ProductionDataID
                                     )";

				IDataParameter[] parameters = {
                    new OracleParameter(":ProductionDataID",OracleDbType.Decimal,productionDataID,ParameterDirection.Input),
                    new OracleParameter(":UpdateUserID", OracleDbType.Decimal, sUserInfo.UserID, ParameterDirection.Input)
				 };

				// Order matches the defect removal; the defect-ID subqueries do not depend on
				// ValueFlag, so the sequence does not change which rows are hit.
				retVal += oracleTrConn.ExecuteNonQuery(sql4, parameters);
				retVal += oracleTrConn.ExecuteNonQuery(sql3, parameters);
				retVal += oracleTrConn.ExecuteNonQuery(sql2, parameters);
				retVal += oracleTrConn.ExecuteNonQuery(sql1, parameters);
				retVal += oracleTrConn.ExecuteNonQuery(sql, parameters);

				// With no defects and no ProductionDataIn row for the ID, all five counts are zero
				// and the warning is returned.
				if (retVal == 0)
				{
					return string.Format(Messages.MSG_CMN_W001,
                        "条码", "保存");
				}
				return null;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

        #endregion

        #region PDA生产工序 查询条码信息 核心

        /// <summary>
        /// Runs the stored procedure pro_pm_checkdryrepairbarcode inside the caller's transaction
        /// and returns its error text, or null when the procedure reports none. Every out parameter
        /// is assigned before returning.
        /// </summary>
        private static string CheckDryRepairBarcode(IDBTransaction oracleTrConn, int procedureID, string barcode, out int goodsID, out string goodsCode, 
            out string goodsName, out string groutingUserCode, SUserInfo sUserInfo)
        {
            try
            {
                // Outputs are read back by position, so this order (error, goods ID, code, name,
                // grouting user code at indexes 2 to 6) must match the reads below.
                IDataParameter[] parameters = { 

                    new OracleParameter("in_procedureid", OracleDbType.Decimal, procedureID, ParameterDirection.Input ),
                    new OracleParameter("in_barcode", OracleDbType.NVarchar2, barcode, ParameterDirection.Input),
                    new OracleParameter("out_errMsg", OracleDbType.NVarchar2,2000,"", ParameterDirection.Output),
                    new OracleParameter("out_goodsID", OracleDbType.Decimal, ParameterDirection.Output),
                    new OracleParameter("out_goodsCode", OracleDbType.NVarchar2,50,"", ParameterDirection.Output),
                    new OracleParameter("out_goodsName", OracleDbType.NVarchar2,50,"", ParameterDirection.Output),
                    new OracleParameter("out_groutingUserCode", OracleDbType.Varchar2,50,null, ParameterDirection.Output)             

                } ;

                oracleTrConn.ExecStoredProcedure("pro_pm_checkdryrepairbarcode", parameters);

                // A database null appears here as the text "null" after string concatenation, so
                // that text is the test for no value; no goods ID yields 0.
                if (!"null".Equals(parameters[3].Value + ""))
                {
                    goodsID = Convert.ToInt32(parameters[3].Value + "");
                }
                else
                {
                    goodsID = 0;
                }

                // Goods code and name are taken as their text form, without the null test applied
                // to the other outputs.
                goodsCode = parameters[4].Value + "";

                goodsName = parameters[5].Value + "";


                // A missing grouting user code is returned as a real null rather than as text.
                if (!"null".Equals(parameters[6].Value + ""))
                {
                    groutingUserCode = parameters[6].Value + "";
                }
                else 
                {
                    groutingUserCode = null;
                }
                 

                   

                // A null error output means the barcode passed the check.
                if ("null".Equals(parameters[2].Value + ""))
                {
                    return null;
                }
                else
                {
                    // Turns the literal four-character sequence backslash, n, backslash, r into an
                    // actual line feed and carriage return, e.g. "A\n\rB" as typed becomes A, a
                    // line break, then B.
                    return parameters[2].Value.ToString().Replace("\\n\\r", "\n\r");
                }
                 
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion


        /// <summary>
        /// Checks a batch of PDA production entries for one procedure in a transaction this method
        /// creates, and returns the error text from the chosen check, or an empty string when it
        /// passes.
        /// </summary>
        public static string AddCheckBarcodePDA(int procedureID, ProductionDataEntity[] productionDataEntitys, SUserInfo sUserInfo)
        {

            // Starts empty rather than null; a ModelType outside 0, -1 and -2 leaves it empty,
            // which is treated as success below.
            string errMsg = "";

            // The transaction is created here and handed to every helper, so all their reads and
            // writes share one commit or rollback.
            IDBTransaction oracleTrConn = ClsDbFactory.CreateDBTransaction(
                           DataBaseType.OracleDataBase,
                           DataManager.ConnectionString);




            try
            {

                // Must run before GetProcedurByID, which queries through this connection.
                oracleTrConn.Connect();


                //获取工序
                ProcedureEntity procedure = GetProcedurByID(oracleTrConn, procedureID);

                //正常工序流程
                if (procedure.ModelType == 0)  //正常流程
                {
                    // Each branch returns an error string; the helpers themselves do not commit.
                    errMsg = AddNormalCheck(oracleTrConn, procedure, productionDataEntitys, sUserInfo);
                }
                else if (procedure.ModelType == -1)  ///完工入库  等同于修正,得做特殊处理
                {
                    errMsg = AddFinishCheckPDA(oracleTrConn, procedure, productionDataEntitys, sUserInfo);
                }
                else if (procedure.ModelType == -2)  ///进窑
                {
                    errMsg = AddIntoKilnCheck(oracleTrConn, procedure, productionDataEntitys, sUserInfo);
                }



                // An empty message commits; a non-empty message skips the commit and is returned
                // to the caller, with no explicit rollback on that path.
                if (string.IsNullOrEmpty(errMsg))
                {
                    oracleTrConn.Commit();
                }

            }
            catch (Exception ex)
            {
                // Any exception, from the procedure lookup or a check routine, rolls back all work
                // done in this call before rethrowing.
                oracleTrConn.Rollback();
                throw ex;
            }

            finally
            {
                // Runs on success, on error message and on exception, so the connection is not
                // left open.
                if (oracleTrConn.ConnState == ConnectionState.Open)
                {
                    oracleTrConn.Disconnect();
                }
            }

            // Empty string on success; the check routine's message otherwise.
            return errMsg;

        }


    }
}
