/*
 * Records a missed-scan entry when a barcode is scanned at a procedure after it skipped a required
 * procedure. All work is done through queries and inserts on the supplied Oracle connection. The
 * single method first looks the barcode up among in-production items. If it is found, candidate
 * skipped procedures come from the item's flow procedure or its rework procedure, and the first
 * candidate from which the scanned procedure can be reached along the flow graph is chosen. If it
 * is not in production but has a grouting detail row, the highest-priority start node on the
 * scanned procedure's production line is taken instead. In both paths an existing entry for the
 * same barcode, skipped procedure and scanned procedure blocks the insert; a new row gets its key
 * from a sequence, and that key is returned, otherwise zero.
 */
using System;
using System.Linq;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using System.Data;
using Oracle.DataAccess.Client;
using System.Data.OleDb;
namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogic
    {
        #region 漏扫添加
        /// <summary>
        /// Returns the MissID of the TP_PM_BarCodeMissing row it inserts, or 0 when nothing is
        /// written. That happens when the barcode is in neither source table, when there is no
        /// candidate or no reachable candidate, when a valid data-in record already exists at
        /// produceid, or when the entry is a duplicate. produceid is the procedure at which the
        /// barcode is now being scanned and is stored as ProcedureID. sUserInfo supplies UserID for
        /// both the create and update user columns, plus AccountID.
        /// </summary>
        public static int AddBarCodeMissing(IDBConnection oracleTrConn,string barcode, int produceid,SUserInfo sUserInfo)
        {
            try
            {

                // Loads the barcode's in-production state. FlowProcedureID anchors the successor
                // search below and is later stored as CompleteProcedureID. NVL folds a null
                // ReworkProcedureID to 0, so a missing value selects the normal-flow branch.
                // Procedure and goods-type columns come through left joins and are null when the
                // joined rows are absent.
                string sqlStr = @"select TP_PM_InProduction.FlowProcedureID,NVL(TP_PM_InProduction.ReworkProcedureID,0) as ReworkProcedureID,
                                        TP_PM_InProduction.GoodsID,TP_PM_InProduction.GoodsCode,TP_PM_InProduction.GoodsName,
                                        TP_PC_Procedure.ProcedureCode,TP_PC_Procedure.ProcedureName,TP_MST_Goods.GoodsTypeID,TP_PM_InProduction.isrefire
                                        from TP_PM_InProduction  left join TP_PC_Procedure
                                        on TP_PM_InProduction.FlowProcedureID=TP_PC_Procedure.ProcedureID
                                        left join TP_MST_Goods on TP_PM_InProduction.GoodsID=TP_MST_Goods.GoodsID
                                        where TP_PM_InProduction.BarCode =:barCode";
                IDataParameter[] parameters = new OracleParameter[] 
                  { 
                    new OracleParameter(":barCode", OracleDbType.Varchar2, barcode, ParameterDirection.Input)
                  };

                // ds is reused for every later query in this method, so each read replaces the
                // previous result set.
                DataSet ds = oracleTrConn.GetSqlResultToDs(sqlStr, parameters);

                int result = 0;
                // Only the first matching row is read; barcodes with no in-production row go to
                // the grouting-detail fallback in the else branch.
                if (ds!= null && ds.Tables[0].Rows.Count > 0)
                {
                    int flowprocedureID = Convert.ToInt32(ds.Tables[0].Rows[0]["FlowProcedureID"]);
                    // Code and name of the flow procedure are kept for the Complete* columns of
                    // the first insert.
                    string completeProcedureCode = ds.Tables[0].Rows[0]["ProcedureCode"].ToString();
                    string completeProcedureName = ds.Tables[0].Rows[0]["ProcedureName"].ToString();
                    int goodsID = Convert.ToInt32(ds.Tables[0].Rows[0]["GoodsID"]);
                    string goodsCode = ds.Tables[0].Rows[0]["GoodsCode"].ToString();
                    string goodsName = ds.Tables[0].Rows[0]["GoodsName"].ToString();
                    int goodstypeid = Convert.ToInt32(ds.Tables[0].Rows[0]["GoodsTypeID"]);
                    // Because of the NVL in the query, 0 here means the item has no rework
                    // procedure.
                    int reworkProcedureID = Convert.ToInt32(ds.Tables[0].Rows[0]["ReworkProcedureID"]);
                    int isrefire = Convert.ToInt32(ds.Tables[0].Rows[0]["isrefire"]);

                    // Without a rework procedure, the candidates are the goods' configured
                    // procedures that are direct FlowFlag 2 successors of the flow procedure and
                    // are active and marked required. They are ordered so that higher MissPriority
                    // is tried first, with displayno breaking ties. The goods ID for this filter
                    // comes from the barcode's grouting detail row, not from the in-production row
                    // read above.
                    if (reworkProcedureID == 0)
                    {
                        sqlStr = @" select TP_PC_Procedure.ProcedureID,TP_PC_Procedure.ProcedureCode,TP_PC_Procedure.ProcedureName,TP_PC_Procedure.NodeType from TP_PC_ProcedureGoods
                                 left join TP_PC_Procedure on TP_PC_ProcedureGoods.ProcedureID=TP_PC_Procedure.ProcedureID
                                  where TP_PC_ProcedureGoods.goodsid=( select Goodsid from TP_PM_GroutingDailyDetail where BarCode=:barCode) 
                                 and  TP_PC_ProcedureGoods.ProcedureID in(
                                                            select  pro.ProcedureID
                                                                    from TP_PC_ProcedureFlow flow
                                                                    inner join TP_PC_Procedure pro
                                                                    on flow.arriveprocedureid = pro.procedureid
                                                                    inner join TP_PC_ProductionLine line
                                                                    on pro.ProductionLineID = line.ProductionLineID
                                                                    where flow.ProcedureID =:procedureID
                                                                    and flow.FlowFlag = 2 and pro.valueflag = '1'
                                                                    -- 非必须工序，不记漏扫
                                                                    and pro.MUSTFLAG = '1'
                                 )  order by MissPriority DESC, displayno --ProcedureCode DESC";
                        parameters = new OracleParameter[] 
                        { 
                            new OracleParameter(":procedureID", OracleDbType.Int32, flowprocedureID, ParameterDirection.Input),
                            new OracleParameter(":barCode", OracleDbType.Varchar2, barcode, ParameterDirection.Input)
                        };
                    }
                    else
                    {
                        // With a rework procedure set, it is the only candidate, so the
                        // reachability test below alone decides whether the scan counts as
                        // skipping it.
                        sqlStr = @"select TP_PC_Procedure.ProcedureID,TP_PC_Procedure.ProcedureCode,TP_PC_Procedure.ProcedureName,TP_PC_Procedure.NodeType from TP_PC_Procedure where ProcedureID=:procedureID";
                        parameters = new OracleParameter[] 
                            { 
                                new OracleParameter(":procedureID", OracleDbType.Int32, reworkProcedureID, ParameterDirection.Input)
                            };
                    }

                    ds = oracleTrConn.GetSqlResultToDs(sqlStr, parameters);
                    // No candidates means nothing can have been skipped, so 0 is returned without
                    // writing.
                    if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                    {
                        return result;
                    }

                    // -1 marks that no candidate has passed the reachability test yet; code and
                    // name stay empty until one does.
                    int missProcedureid = -1;
                    string missProcedureCode = "";
                    string missProcedureName = "";
                    // Candidates are tried in the query's priority order, and the first one from
                    // which produceid is reachable wins. ds is reassigned inside the loop, but
                    // foreach keeps walking the candidate table because its enumerator was taken
                    // before the reassignment.
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        // Hierarchical walk over FlowFlag 2 edges starting at the candidate:
                        // CONNECT BY follows each edge's arriveprocedureid to the next edge,
                        // NOCYCLE stops loops, and edges leading back into the candidate are
                        // dropped first. A row whose arriveprocedureid equals produceid means the
                        // scanned procedure lies downstream. Example: with edges 10->11, 11->13
                        // and 13->15, candidate 11 and produceid 15 give a row ending at 15, so 11
                        // is recorded as skipped. If 15 is itself the candidate, edges into 15 are
                        // excluded, nothing matches, and that candidate is passed over.
                        sqlStr = @"select * from (select procedureid, arriveprocedureid,ltrim(sys_connect_by_path(procedureid,'->')||'->'||arriveprocedureid) sybp from (  
	  select * from TP_PC_PROCEDUREFLOW where arriveprocedureid<>:missProcedureid and flowflag=2 )	   start with procedureid=:missProcedureid
	  connect by nocycle procedureid=prior arriveprocedureid) where arriveprocedureid=:judgeProcedureid ";
                        parameters = new OracleParameter[] 
                        { 
                            new OracleParameter(":missProcedureid", OracleDbType.Int32, Convert.ToInt32(dr["ProcedureID"]), ParameterDirection.Input),
                            new OracleParameter(":judgeProcedureid", OracleDbType.Int32, produceid, ParameterDirection.Input)
                        };

                        ds = oracleTrConn.GetSqlResultToDs(sqlStr, parameters);
                        if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                        {
                            // The scanned procedure is not reachable from this candidate, so the
                            // next lower-priority one is tried.
                            continue;
                        }
                        // Code and name come straight from the candidate row, so the skipped
                        // procedure needs no extra lookup.
                        missProcedureid = Convert.ToInt32(dr["ProcedureID"]);
                        missProcedureCode = dr["ProcedureCode"].ToString();
                        missProcedureName = dr["ProcedureName"].ToString();
                        break;
                    }
                    // No candidate leads to the scanned procedure, so this scan is not treated as
                    // skipping anything and 0 is returned.
                    if (missProcedureid == -1)
                    {
                        return result;
                    }

                    // A valid data-in record for this barcode at produceid ends processing with 0.
                    // A missed scan is considered only when no such row exists.
                    sqlStr = @"select 1 from TP_PM_ProductionDataIn where barcode=:barcode and ProcedureID=:ProcedureID and ValueFlag=1";
                    parameters = new OracleParameter[] 
                        { 
                            new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input),
                            new OracleParameter(":ProcedureID", OracleDbType.Int32, produceid, ParameterDirection.Input)
                        };
                    ds = oracleTrConn.GetSqlResultToDs(sqlStr, parameters);
                    // Both conditions must hold to continue, so a null DataSet also skips the
                    // insert.
                    if (ds != null && ds.Tables[0].Rows.Count == 0)
                    {
                        // Duplicate guard keyed on barcode, skipped procedure and scanned
                        // procedure, so repeating the same scan adds no second row.
                        sqlStr = @"select 1 from TP_PM_BarCodeMissing where barcode=:barcode and MissProcedureID=:MissProcedureID and ProcedureID=:ProcedureID";
                        parameters = new OracleParameter[] 
                        { 
                            new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input),
                            new OracleParameter(":MissProcedureID", OracleDbType.Int32, missProcedureid, ParameterDirection.Input),
                            new OracleParameter(":ProcedureID", OracleDbType.Int32, produceid, ParameterDirection.Input)
                        };
                        ds = oracleTrConn.GetSqlResultToDs(sqlStr, parameters);
                        // 如果不存在则更新 
                        if (ds != null && ds.Tables[0].Rows.Count == 0)
                        {
                            int missOrganizationID = 0;
                            string missOrganizationName = "";
                            string missOrganizationCode = "";
                            string missOrganizationFullName = "";


                            // The organization stored on the missed-scan row is that of the
                            // skipped procedure, not of the scanned one. The left join yields null
                            // organization columns when the procedure has no matching
                            // organization.
                            sqlStr = @"select TP_MST_Organization.OrganizationID 
                                                 ,TP_MST_Organization.OrganizationName
                                                 ,TP_MST_Organization.OrganizationCode
                                                 ,TP_MST_Organization.OrganizationFullName
                                            from TP_PC_Procedure left join TP_MST_Organization
                                            on TP_MST_Organization.OrganizationID=TP_PC_Procedure.OrganizationID
                                            where TP_PC_Procedure.ProcedureID=:ProcedureID";
                            parameters = new OracleParameter[] 
                            { 
                            new OracleParameter(":ProcedureID", OracleDbType.Int32, missProcedureid, ParameterDirection.Input), 
                            };
                            ds = oracleTrConn.GetSqlResultToDs(sqlStr, parameters);
                            missOrganizationID = Convert.ToInt32(ds.Tables[0].Rows[0]["OrganizationID"]);
                            missOrganizationName = ds.Tables[0].Rows[0]["OrganizationName"].ToString();
                            missOrganizationCode = ds.Tables[0].Rows[0]["OrganizationCode"].ToString();
                            missOrganizationFullName = ds.Tables[0].Rows[0]["OrganizationFullName"].ToString();

                            // The scanned procedure's code and name are stored as ProcedureCode
                            // and ProcedureName. They stay empty strings if produceid has no
                            // procedure row.
                            sqlStr = @"select TP_PC_Procedure.ProcedureID   
                                                 ,TP_PC_Procedure.ProcedureCode 
                                                 ,TP_PC_Procedure.ProcedureName 
                                            from TP_PC_Procedure 
                                            where TP_PC_Procedure.ProcedureID=:ProcedureID";

                            parameters = new OracleParameter[] 
                            { 
                                new OracleParameter(":ProcedureID", OracleDbType.Int32, produceid, ParameterDirection.Input), 
                            };
                            ds = oracleTrConn.GetSqlResultToDs(sqlStr, parameters);
                            string procedureCode = "";
                            string procedureName = "";
                            if (ds != null && ds.Tables[0].Rows.Count > 0)
                            {
                                procedureCode = ds.Tables[0].Rows[0]["ProcedureCode"].ToString();
                                procedureName = ds.Tables[0].Rows[0]["ProcedureName"].ToString();
                            }
                            // MissID is drawn from the sequence before the insert and kept in
                            // result, so the caller receives the key of the row written. Oracle
                            // does not give a sequence value back, so one is consumed even if the
                            // insert then fails.
                            string sqlStr2 = "select SEQ_PM_BarCodeMissing_MissID.nextval from dual";
                            result = Convert.ToInt32(oracleTrConn.GetSqlResultToStr(sqlStr2));
                            // This path fills the Complete* columns from the in-production flow
                            // procedure. They sit alongside the scanned procedure (ProcedureID)
                            // and the skipped one (MissProcedureID).
                            sqlStr = @"insert into TP_PM_BarCodeMissing(MissID,
                                          BarCode,
                                          OrganizationID,
                                          OrganizationName,
                                          OrganizationCode,
                                          OrganizationFullName,
                                          CompleteProcedureID,
                                          CompleteProcedureCode,
                                          CompleteProcedureName,
                                          ProcedureID,
                                          ProcedureCode,
                                          ProcedureName,
                                          MissProcedureID,
                                          MissProcedureCode,
                                          MissProcedureName,
                                          GoodsID, 
                                          GoodsCode,
                                          GoodsName,
                                          GoodsTypeID,
                                          CreateUserID,
                                          UpdateUserID,
                                          AccountID
                                        ) values
                                        ( :MissID,
                                          :BarCode,
                                          :OrganizationID,
                                          :OrganizationName,
                                          :OrganizationCode,
                                          :OrganizationFullName,
                                          :CompleteProcedureID,
                                          :CompleteProcedureCode,
                                          :CompleteProcedureName,
                                          :ProcedureID,
                                          :ProcedureCode,
                                          :ProcedureName,
                                          :MissProcedureID,
                                          :MissProcedureCode,
                                          :MissProcedureName,
                                          :GoodsID, 
                                          :GoodsCode,
                                          :GoodsName,
                                          :GoodsTypeID,
                                          :CreateUserID,
                                          :UpdateUserID,
                                          :AccountID
                                        )
                                        ";
                            // Values follow the insert's column order; the calling user's ID fills
                            // both CreateUserID and UpdateUserID.
                            parameters = new OracleParameter[] 
                            { 
                                new OracleParameter(":MissID", OracleDbType.Int32, result, ParameterDirection.Input),
                                new OracleParameter(":BarCode", OracleDbType.Varchar2, barcode, ParameterDirection.Input),
                                new OracleParameter(":OrganizationID", OracleDbType.Int32, missOrganizationID, ParameterDirection.Input), 
                                new OracleParameter(":OrganizationName", OracleDbType.Varchar2, missOrganizationName, ParameterDirection.Input), 
                                new OracleParameter(":OrganizationCode", OracleDbType.Varchar2, missOrganizationCode, ParameterDirection.Input), 
                                new OracleParameter(":OrganizationFullName", OracleDbType.Varchar2, missOrganizationFullName, ParameterDirection.Input), 
                                new OracleParameter(":CompleteProcedureID", OracleDbType.Int32, flowprocedureID, ParameterDirection.Input), 
                                new OracleParameter(":CompleteProcedureCode", OracleDbType.Varchar2,completeProcedureCode, ParameterDirection.Input), 
                                new OracleParameter(":CompleteProcedureName", OracleDbType.Varchar2, completeProcedureName, ParameterDirection.Input), 
                                new OracleParameter(":ProcedureID", OracleDbType.Int32, produceid, ParameterDirection.Input),
                                new OracleParameter(":ProcedureCode", OracleDbType.Varchar2, procedureCode, ParameterDirection.Input), 
                                new OracleParameter(":ProcedureName", OracleDbType.Varchar2, procedureName, ParameterDirection.Input), 
                                new OracleParameter(":MissProcedureID", OracleDbType.Int32, missProcedureid, ParameterDirection.Input), 
                                new OracleParameter(":MissProcedureCode", OracleDbType.Varchar2, missProcedureCode, ParameterDirection.Input), 
                                new OracleParameter(":MissProcedureName", OracleDbType.Varchar2, missProcedureName, ParameterDirection.Input), 
                                new OracleParameter(":GoodsID", OracleDbType.Int32, goodsID, ParameterDirection.Input),
                                new OracleParameter(":GoodsCode", OracleDbType.Varchar2, goodsCode, ParameterDirection.Input), 
                                new OracleParameter(":GoodsName", OracleDbType.Varchar2, goodsName, ParameterDirection.Input),
                                new OracleParameter(":GoodsTypeID", OracleDbType.Int32, goodstypeid, ParameterDirection.Input),
                                new OracleParameter(":CreateUserID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input), 
                                new OracleParameter(":UpdateUserID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                                new OracleParameter(":AccountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input)
                            };
                            // The insert runs through GetSqlResultToStr, and its return value is
                            // not used.
                            oracleTrConn.GetSqlResultToStr(sqlStr, parameters);

                        }
                    }
                }
                else
                {
                    // Fallback for barcodes with no in-production row: goods data comes from the
                    // grouting detail record. Without that record nothing is recorded and 0 is
                    // returned.
                    sqlStr = @"select TP_PM_GroutingDailyDetail.BarCode,TP_PM_GroutingDailyDetail.GoodsID,TP_PM_GroutingDailyDetail.GoodsCode,
                                   TP_PM_GroutingDailyDetail.GoodsName,TP_MST_Goods.GoodsTypeID 
                                    from TP_PM_GroutingDailyDetail
                                    left join TP_MST_Goods on TP_PM_GroutingDailyDetail.GoodsID=TP_MST_Goods.GoodsID
                                  where TP_PM_GroutingDailyDetail.BarCode=:BarCode";
                    parameters = new OracleParameter[] 
                  { 
                    new OracleParameter(":BarCode", OracleDbType.Varchar2, barcode, ParameterDirection.Input)
                  };
                    // Only the first grouting detail row for the barcode is used.
                    ds = oracleTrConn.GetSqlResultToDs(sqlStr, parameters);
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        int goodsID = Convert.ToInt32(ds.Tables[0].Rows[0]["GoodsID"]);
                        string goodsCode = ds.Tables[0].Rows[0]["GoodsCode"].ToString();
                        string goodsName = ds.Tables[0].Rows[0]["GoodsName"].ToString();
                        int goodstypeid = Convert.ToInt32(ds.Tables[0].Rows[0]["GoodsTypeID"]);

                        int productionlineID = 0;
                        sqlStr = @"select ProductionLineID from TP_PC_Procedure where ProcedureID=:procedureID";
                        parameters = new OracleParameter[] 
                        { 
                            new OracleParameter(":procedureID", OracleDbType.Int32, produceid, ParameterDirection.Input),
                        };
                        ds = oracleTrConn.GetSqlResultToDs(sqlStr, parameters);
                        if (ds != null && ds.Tables[0].Rows.Count > 0)
                        {
                            productionlineID = Convert.ToInt32(ds.Tables[0].Rows[0]["ProductionLineID"]);
                        }


                        // Candidates here are the goods' active procedures with NodeType 1 on the
                        // scanned procedure's production line, ordered by highest misspriority
                        // first, then displayno. Unlike the in-production path, no
                        // flow-reachability test or data-in check is applied. The first row is
                        // taken directly as the skipped procedure.
                        sqlStr = @" select TP_PC_Procedure.ProcedureID,TP_PC_Procedure.ProcedureCode,TP_PC_Procedure.ProcedureName,TP_PC_Procedure.NodeType from TP_PC_ProcedureGoods
                                 left join TP_PC_Procedure on TP_PC_ProcedureGoods.ProcedureID=TP_PC_Procedure.ProcedureID
                                  where TP_PC_ProcedureGoods.goodsid=( select Goodsid from TP_PM_GroutingDailyDetail where BarCode=:barCode) 
                                 and  TP_PC_ProcedureGoods.ProcedureID in(
                                                            select  ProcedureID
                                                                    from TP_PC_Procedure
                                                                    where ProductionLineID =:ProductionLineID and NodeType=1 and valueflag = '1')
                                 order by TP_PC_Procedure.misspriority desc, TP_PC_Procedure.displayno";
                        parameters = new OracleParameter[] 
                        { 
                            new OracleParameter(":ProductionLineID", OracleDbType.Int32, productionlineID, ParameterDirection.Input),
                            new OracleParameter(":barCode", OracleDbType.Varchar2, barcode, ParameterDirection.Input)
                        };

                        ds = oracleTrConn.GetSqlResultToDs(sqlStr, parameters);

                        if (ds != null && ds.Tables[0].Rows.Count > 0)
                        {
                           
                            // Only the top-ranked row is used. For example, candidates with
                            // misspriority 3 and 1 always yield the one with 3, whatever procedure
                            // was scanned.
                            int missProcedureID = Convert.ToInt32(ds.Tables[0].Rows[0]["ProcedureID"]);
                            string missProcedureCode = ds.Tables[0].Rows[0]["ProcedureCode"].ToString();
                            string missProcedureName = ds.Tables[0].Rows[0]["ProcedureName"].ToString();

                            // Same duplicate guard as the in-production path, keyed on barcode,
                            // skipped procedure and scanned procedure.
                            sqlStr = @"select 1 from TP_PM_BarCodeMissing where barcode=:barcode and MissProcedureID=:MissProcedureID and ProcedureID=:ProcedureID";
                            parameters = new OracleParameter[] 
                            { 
                                new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input),
                                new OracleParameter(":MissProcedureID", OracleDbType.Int32, missProcedureID, ParameterDirection.Input),
                                new OracleParameter(":ProcedureID", OracleDbType.Int32, produceid, ParameterDirection.Input)
                            };
                            ds = oracleTrConn.GetSqlResultToDs(sqlStr, parameters);
                            // 如果不存在则更新 
                            if (ds != null && ds.Tables[0].Rows.Count == 0)
                            {
                                int missOrganizationID = 0;
                                string missOrganizationName = "";
                                string missOrganizationCode = "";
                                string missOrganizationFullName = "";


                                // As in the first path, the organization recorded is that of the
                                // skipped procedure.
                                sqlStr = @"select TP_MST_Organization.OrganizationID 
                                                 ,TP_MST_Organization.OrganizationName
                                                 ,TP_MST_Organization.OrganizationCode
                                                 ,TP_MST_Organization.OrganizationFullName
                                            from TP_PC_Procedure left join TP_MST_Organization
                                            on TP_MST_Organization.OrganizationID=TP_PC_Procedure.OrganizationID
                                            where TP_PC_Procedure.ProcedureID=:ProcedureID";
                                parameters = new OracleParameter[] 
                                { 
                                new OracleParameter(":ProcedureID", OracleDbType.Int32, missProcedureID, ParameterDirection.Input), 
                                };
                                ds = oracleTrConn.GetSqlResultToDs(sqlStr, parameters);
                                missOrganizationID = Convert.ToInt32(ds.Tables[0].Rows[0]["OrganizationID"]);
                                missOrganizationName = ds.Tables[0].Rows[0]["OrganizationName"].ToString();
                                missOrganizationCode = ds.Tables[0].Rows[0]["OrganizationCode"].ToString();
                                missOrganizationFullName = ds.Tables[0].Rows[0]["OrganizationFullName"].ToString();

                                // These values are the scanned procedure's code and name and are
                                // bound to ProcedureCode and ProcedureName below. They stay empty
                                // when produceid has no procedure row.
                                sqlStr = @"select TP_PC_Procedure.ProcedureID   
                                                 ,TP_PC_Procedure.ProcedureCode 
                                                 ,TP_PC_Procedure.ProcedureName 
                                            from TP_PC_Procedure 
                                            where TP_PC_Procedure.ProcedureID=:ProcedureID";

                                parameters = new OracleParameter[] 
                                { 
                                    new OracleParameter(":ProcedureID", OracleDbType.Int32, produceid, ParameterDirection.Input), 
                                };
                                ds = oracleTrConn.GetSqlResultToDs(sqlStr, parameters);
                                string completeProcedureCode = "";
                                string completeProcedureName = "";
                                if (ds != null && ds.Tables[0].Rows.Count > 0)
                                {
                                    completeProcedureCode = ds.Tables[0].Rows[0]["ProcedureCode"].ToString();
                                    completeProcedureName = ds.Tables[0].Rows[0]["ProcedureName"].ToString();
                                }

                                // Same sequence draw as in the first path; result becomes this
                                // row's MissID and the method's return value.
                                string sqlStr2 = "select SEQ_PM_BarCodeMissing_MissID.nextval from dual";
                                result = Convert.ToInt32(oracleTrConn.GetSqlResultToStr(sqlStr2));
                                // This insert leaves out the Complete* columns, since no
                                // in-production flow procedure exists for the barcode on this
                                // path.
                                sqlStr = @"insert into TP_PM_BarCodeMissing(MissID,
                                          BarCode,
                                          OrganizationID,
                                          OrganizationName,
                                          OrganizationCode,
                                          OrganizationFullName,
                                          ProcedureID,
                                          ProcedureCode,
                                          ProcedureName,
                                          MissProcedureID,
                                          MissProcedureCode,
                                          MissProcedureName,
                                          GoodsID, 
                                          GoodsCode,
                                          GoodsName,
                                          GoodsTypeID,
                                          CreateUserID,
                                          UpdateUserID,
                                          AccountID
                                        ) values
                                        ( :MissID,
                                          :BarCode,
                                          :OrganizationID,
                                          :OrganizationName,
                                          :OrganizationCode,
                                          :OrganizationFullName,
                                          :ProcedureID,
                                          :ProcedureCode,
                                          :ProcedureName,
                                          :MissProcedureID,
                                          :MissProcedureCode,
                                          :MissProcedureName,
                                          :GoodsID, 
                                          :GoodsCode,
                                          :GoodsName,
                                          :GoodsTypeID,
                                          :CreateUserID,
                                          :UpdateUserID,
                                          :AccountID
                                        )
                                        ";
                                // Values are bound in the insert's column order; as in the first
                                // path, ProcedureID is produceid and MissProcedureID is the
                                // skipped procedure.
                                parameters = new OracleParameter[] 
                                { 
                                     new OracleParameter(":MissID", OracleDbType.Int32, result, ParameterDirection.Input),
                                    new OracleParameter(":BarCode", OracleDbType.Varchar2, barcode, ParameterDirection.Input),
                                    new OracleParameter(":OrganizationID", OracleDbType.Int32, missOrganizationID, ParameterDirection.Input), 
                                    new OracleParameter(":OrganizationName", OracleDbType.Varchar2, missOrganizationName, ParameterDirection.Input), 
                                    new OracleParameter(":OrganizationCode", OracleDbType.Varchar2, missOrganizationCode, ParameterDirection.Input), 
                                    new OracleParameter(":OrganizationFullName", OracleDbType.Varchar2, missOrganizationFullName, ParameterDirection.Input), 
                                    new OracleParameter(":ProcedureID", OracleDbType.Int32, produceid, ParameterDirection.Input),
                                    new OracleParameter(":ProcedureCode", OracleDbType.Varchar2,completeProcedureCode, ParameterDirection.Input), 
                                    new OracleParameter(":ProcedureName", OracleDbType.Varchar2, completeProcedureName, ParameterDirection.Input), 
                                    new OracleParameter(":MissProcedureID", OracleDbType.Int32, missProcedureID, ParameterDirection.Input), 
                                    new OracleParameter(":MissProcedureCode", OracleDbType.Varchar2, missProcedureCode, ParameterDirection.Input), 
                                    new OracleParameter(":MissProcedureName", OracleDbType.Varchar2, missProcedureName, ParameterDirection.Input), 
                                    new OracleParameter(":GoodsID", OracleDbType.Int32, goodsID, ParameterDirection.Input),
                                    new OracleParameter(":GoodsCode", OracleDbType.Varchar2, goodsCode, ParameterDirection.Input), 
                                    new OracleParameter(":GoodsName", OracleDbType.Varchar2, goodsName, ParameterDirection.Input),
                                    new OracleParameter(":GoodsTypeID", OracleDbType.Int32, goodstypeid, ParameterDirection.Input),
                                    new OracleParameter(":CreateUserID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input), 
                                    new OracleParameter(":UpdateUserID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                                    new OracleParameter(":AccountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input)
                                };
                                // Executes the insert; its return value is not used, and any
                                // database error goes to the catch below.
                                oracleTrConn.GetSqlResultToStr(sqlStr, parameters);

                            }
                        }
                    }
                }


                // result is still 0 unless one of the two inserts ran, in which case it holds that
                // row's MissID.
                return result;
            }
            catch (Exception ex)
            {
                // Every exception is rethrown to the caller, so a failure never comes back as a 0
                // result.
                throw ex;
            }
        }
        #endregion    
    }
}
