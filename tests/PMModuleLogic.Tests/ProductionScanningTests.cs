/*
 * Drives barcodes through the PM scanning entry points against a small seeded line, then checks
 * the result strings and the in-production, production-data and missing-scan rows they leave. The
 * constructor seeds five procedures, the flow between them, which goods and users each procedure
 * accepts, and three grouted barcodes. B003 is goods G2, which only P01 accepts. Scan builds the
 * scan table and AddWorkPiece feeds it in. HandOverSinglePoint first switches P01 and P02 to
 * single-point collection.
 */
using System;
using System.Data;
using System.Linq;
using Brisalin.LANLEVO.PRD.Service.PMModuleLogic;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Xunit;
using Logic = Brisalin.LANLEVO.PRD.Service.PMModuleLogic.PMModuleLogic;

namespace PMModuleLogic.Tests
{
    /// <summary>
    /// 工序扫描：一条生产线 P01(开始)→P02→P03(必经)→P04(结束)，P05 为不在流程里的特殊返修工序
    /// </summary>
    public class ProductionScanningTests
    {
        public ProductionScanningTests()
        {
            // User 2 may work at P01 to P04 and user 3 only at P01. Every barcode is grouted today
            // under user code W001, which the single-point handover later has to match.
            TestDb.Exec(@"TRUNCATE TP_MST_Account, TP_MST_User, TP_HR_Staff, TP_MST_UserStaff, TP_MST_Goods, TP_MST_Organization, TP_PC_ProductionLine,
  TP_PC_Procedure, TP_PC_ProcedureFlow, TP_PC_ProcedureGoods, TP_PC_ProcedureUser, TP_PM_GroutingDaily,
  TP_PM_GroutingDailyDetail, TP_PM_UsedBarCode, TP_PM_InProduction, TP_PM_ProductionData, TP_PM_ProductionDataIn,
  TP_PM_BarCodeMissing, TP_PM_FinishedProduct, TP_PC_ClassesSetting, TP_PC_ClassesDetail, TP_MST_GoodsLevel;
INSERT INTO TP_MST_Account VALUES (1, 'A1');
INSERT INTO TP_MST_Organization VALUES (5, 'O05', '一厂/成型', '成型');
INSERT INTO TP_MST_User (UserID, UserCode, UserName, AccountID, IsPublicBody, IsWorker, OrganizationID, ValueFlag) VALUES
  (1, 'U001', '管理员', 1, '0', '0', 5, '1'), (2, 'W001', '张工', 1, '0', '1', 5, '1'), (3, 'W002', '李工', 1, '0', '1', 5, '1');
INSERT INTO TP_HR_Staff (StaffID, AccountID, StaffCode, StaffName, StaffStatus, ValueFlag) VALUES (2, 1, 'S2', '张工', 1, '1'), (3, 1, 'S3', '李工', 1, '1');
INSERT INTO TP_MST_UserStaff (StaffID, UJobsID, UserID) VALUES (2, 1, 2), (3, 1, 3);
INSERT INTO TP_MST_Goods (GoodsID, DeliverLimitCycle, GoodsCode, GoodsName, GoodsTypeID, Goods_Line_Type, MaterialCode, PlateLimitNum)
  VALUES (1, 0, 'G1', '坐便器', 1, 1, 'M1', 0), (2, 0, 'G2', '洗面盆', 1, 1, 'M2', 0);
INSERT INTO TP_PC_ProductionLine VALUES (1, 'L1', '一号线');
INSERT INTO TP_PC_Procedure (ProcedureID, AccountID, BarCodeFlag, CodeCheckFlag, CollectType, DeliverType, DisplayNo, IsSpecialRework,
  MissPriority, ModelType, MustFlag, NodeType, OrganizationID, PieceType, ProcedureCode, ProcedureName, ProcedureModel, ProductionLineID, ValueFlag) VALUES
  (1, 1, 1, '0', 1, 1, 1, '0', 0, 0, '1', 1, 5, '1', 'P01', '交坯', 1, 1, '1'),
  (2, 1, 1, '0', 1, 1, 2, '0', 0, 0, '1', 2, 5, '1', 'P02', '修坯', 1, 1, '1'),
  (3, 1, 1, '0', 1, 1, 3, '0', 0, 0, '1', 2, 5, '1', 'P03', '施釉', 1, 1, '1'),
  (4, 1, 1, '0', 1, 1, 4, '0', 0, 0, '1', 3, 5, '1', 'P04', '成品', 1, 1, '1'),
  (5, 1, 1, '0', 1, 1, 5, '1', 0, 0, '0', 2, 5, '1', 'P05', '返修', 1, 1, '1');
INSERT INTO TP_PC_ProcedureFlow (ProcedureID, ArriveProcedureID, FlowFlag) VALUES (1, 2, 2), (2, 3, 2), (3, 4, 2);
INSERT INTO TP_PC_ProcedureGoods (GoodsID, ProcedureID) VALUES (1, 1), (1, 2), (1, 3), (1, 4), (1, 5), (2, 1);
INSERT INTO TP_PC_ProcedureUser (ProcedureID, UserID) VALUES (1, 2), (2, 2), (3, 2), (4, 2), (1, 3);
INSERT INTO TP_PM_GroutingDaily (GroutingDailyID, AccountID, GroutingDate, GroutingLineID, GroutingLineCode, ValueFlag, UserID, UserCode)
  VALUES (1, 1, oracle.trunc(oracle.sysdate()), 1, 'GL1', '1', 2, 'W001');
INSERT INTO TP_PM_GroutingDailyDetail (GroutingDailyDetailID, GroutingDailyID, GroutingLineID, GroutingLineCode, GroutingDate, UserID, UserCode,
  GroutingLineName, GMouldTypeID, CanManyTimes, GroutingLineDetailID, ClassesSettingID, MouldCode, GoodsID, GoodsCode, GoodsName, GroutingMouldCode, GroutingCount, GroutingFlag, AccountID, ValueFlag, BarCode, BeginningFlag, IsPublicBody, SpecialRepairFlag)
  VALUES (1, 1, 1, 'GL1', oracle.trunc(oracle.sysdate()), 2, 'W001', '一号成型线', 1, '0', 11, 1, 'MD1', 1, 'G1', '坐便器', 'GM1', 3, '1', 1, '1', 'B001', '0', '0', '0'),
         (2, 1, 1, 'GL1', oracle.trunc(oracle.sysdate()), 2, 'W001', '一号成型线', 1, '0', 12, 1, 'MD2', 1, 'G1', '坐便器', 'GM2', 3, '1', 1, '1', 'B002', '0', '0', '0'),
         (3, 1, 1, 'GL1', oracle.trunc(oracle.sysdate()), 2, 'W001', '一号成型线', 1, '0', 13, 1, 'MD3', 2, 'G2', '洗面盆', 'GM3', 3, '1', 1, '1', 'B003', '0', '0', '0');
INSERT INTO TP_PM_UsedBarCode (AccountID, BarCode, BarCodeStatus, GroutingDailyDetailID) VALUES (1, 'B001', 1, 1), (1, 'B002', 1, 2), (1, 'B003', 1, 3);
INSERT INTO TP_MST_GoodsLevel VALUES (4, 1, '优等品', 4, '1'), (5, 1, '半成品', 5, '1')");
        }

        /// <summary>
        /// Builds one row per barcode, all scanned by user 2 with an empty LogoID, using the column
        /// names the DAL reads.
        /// </summary>
        private static DataTable Scan(params string[] barcodes)
        {
            DataTable t = new DataTable();
            foreach (string c in new[] { "Barcode", "UserID", "UserCode", "UserName", "LogoID" })
                t.Columns.Add(c);
            foreach (string b in barcodes)
                t.Rows.Add(b, 2, "W001", "张工", "");
            return t;
        }

        private static string AddWorkPiece(int procedureID, params string[] barcodes)
        {
            ProcedureEntity procedure;
            DataTable r = PMModuleLogicDAL.AddWorkPiece(procedureID, Scan(barcodes), TestDb.User, out procedure);
            // Only the first row's result is returned, and an empty string means accepted, so a
            // call with several barcodes reports only the first one's outcome.
            return r.Rows[0]["BarcodeScanResult"].ToString();
        }

        [Fact]
        public void GroutedBarcodesMoveThroughTheLineToFinished()
        {
            Assert.Equal("", AddWorkPiece(1, "B001", "B002"));
            Assert.Equal("", AddWorkPiece(2, "B001", "B002"));
            Assert.Equal("2,2", TestDb.Query("SELECT FlowProcedureID FROM TP_PM_InProduction ORDER BY BarCode").Rows
                .Cast<DataRow>().Select(r => r[0].ToString()).Aggregate((a, b) => a + "," + b));
            // While the piece is in production this gives the last completed procedure; after P04,
            // the end node, it gives -2.
            Assert.Equal(2, Logic.GetCompleteProcedureID("B001"));
            Assert.Equal("", AddWorkPiece(3, "B001"));
            Assert.Equal("", AddWorkPiece(4, "B001"));
            Assert.Equal(-2, Logic.GetCompleteProcedureID("B001"));
            // B001 has four records, P01 to P04, and B002 has one at P01, which makes 5. B002's
            // P02 record matches neither condition.
            Assert.Equal("5", TestDb.Query("SELECT count(*) FROM TP_PM_ProductionData WHERE BarCode = 'B001' OR ProcedureID = 1").Rows[0][0].ToString());
        }

        [Fact]
        public void SkippedMustStepIsRecordedAsMissingScan()
        {
            AddWorkPiece(1, "B001");
            AddWorkPiece(2, "B001");
            // Checking at P04 skips P03, a must-pass step, yet gives no error. Instead errorFlag
            // holds the ID of the missing-scan row just written for P03.
            DataRow r = Logic.CheckBarcode(4, "B001", TestDb.User, false).Tables[0].Rows[0];
            Assert.Equal("", r["errorInfo"]);
            int missID = Convert.ToInt32(r["errorFlag"]);
            Assert.Equal("3", TestDb.Query("SELECT MissProcedureID FROM TP_PM_BarCodeMissing WHERE MissID = " + missID).Rows[0][0].ToString());
            // Both codes are existing users, so the comma-separated list is stored and 1 is
            // returned.
            Assert.Equal(1, PMModuleLogicDAL.UpdateGroutingUserCodeByMissingID("W001,W002", missID, TestDb.User));
            // An unknown code returns -1 and leaves the earlier list in place, as the next
            // assertion shows.
            Assert.Equal(-1, PMModuleLogicDAL.UpdateGroutingUserCodeByMissingID("X999", missID, TestDb.User));
            Assert.Equal("W001,W002", TestDb.Query("SELECT MissUserCode FROM TP_PM_BarCodeMissing").Rows[0][0]);
        }

        [Fact]
        public void CheckAtStartStepStartsFreshPieceAfterAlreadyStartedOne()
        {
            // B001 已开始并在制，被退回 P01 返修；B002 尚未开始
            AddWorkPiece(1, "B001");
            TestDb.Exec("UPDATE TP_PM_InProduction SET ReworkProcedureID = 1 WHERE BarCode = 'B001'; UPDATE TP_PM_GroutingDaily SET GMouldTypeID = 1, CanManyTimes = '0'");
            ProductionDataEntity[] batch = new[] { "B001", "B002" }.Select(b => new ProductionDataEntity
                { Barcode = b, UserID = 2, UserCode = "W001", UserName = "张工", GoodsLevelTypeID = 4 }).ToArray();
            // A null return means the whole batch passed, and B002 gets its first in-production
            // row at P01.
            Assert.Null(PMModuleLogicDAL.AddCheckBarcode(1, batch, TestDb.User));
            Assert.Equal("1", TestDb.Query("SELECT FlowProcedureID FROM TP_PM_InProduction WHERE BarCode = 'B002'").Rows[0][0].ToString());
        }

        [Fact]
        public void BarcodeNotAllowedAtTheStepIsRefused()
        {
            AddWorkPiece(1, "B001");
            // Each refusal names its cause: unknown barcode, never started (B003 was never scanned
            // at P01), and a step with no flow from the current one. Messages join cause and
            // reason with \n\r.
            Assert.Equal("条码[B009]不存在", AddWorkPiece(2, "B009"));
            Assert.Equal("条码[B003]不可以经过该工序\n\r原因：产品不在生产中", AddWorkPiece(2, "B003"));
            Assert.Equal("条码[B001]不可以经过该工序\n\r原因：产品当前所在工序[P01 交坯]之后不能到达该工序", AddWorkPiece(5, "B001"));
            // With P02's goods link removed, the PDA check reports that G1 is not set up for that
            // procedure.
            TestDb.Exec("DELETE FROM TP_PC_ProcedureGoods WHERE ProcedureID = 2");
            DataRow r = Logic.CheckBarcodePDA(2, "B001", TestDb.User).Tables[0].Rows[0];
            Assert.Equal("条码[B001]不可以经过该工序\n\r原因：条码对应的产品编码[G1]没有在该工序中配置", r["ErrorMsg"]);
            // None of the refused scans moved B001, so it is still at P01.
            Assert.Equal(1, TestDb.Query("SELECT 1 FROM TP_PM_InProduction WHERE FlowProcedureID = 1").Rows.Count);
        }

        /// <summary>P01 改为单点交坯（成型工号须与交坯工号一致），P02 改为单点过程工序</summary>
        private static string HandOverSinglePoint(string barcode)
        {
            // These updates last for the rest of the test, so later AddWorkPiece calls at P02 also
            // run in single-point mode.
            TestDb.Exec("UPDATE TP_PC_Procedure SET CollectType = 2, ModelType = 5, DeliverType = 0 WHERE ProcedureID = 1; UPDATE TP_PC_Procedure SET CollectType = 2 WHERE ProcedureID = 2");
            DataTable scan = Scan(barcode);
            // Single-point handover reads a grouting user code per row, and W001 matches the code
            // stored on the grouting detail.
            scan.Columns.Add("GroutingUserCode");
            scan.Rows[0]["GroutingUserCode"] = "W001";
            ProcedureEntity procedure;
            return PMModuleLogicDAL.AddWorkPiece(1, scan, TestDb.User, out procedure).Rows[0]["BarcodeScanResult"].ToString();
        }

        [Fact]
        public void SinglePointStepsHandOverAndMoveOn()
        {
            Assert.Equal("", HandOverSinglePoint("B001"));
            // The handover sets both BeginningFlag and DeliverFlag on the grouting detail.
            Assert.Equal("1,1", TestDb.Query("SELECT BeginningFlag || ',' || DeliverFlag FROM TP_PM_GroutingDailyDetail WHERE BarCode = 'B001'").Rows[0][0]);
            Assert.Equal("", AddWorkPiece(2, "B001"));
            Assert.Equal("2", TestDb.Query("SELECT FlowProcedureID FROM TP_PM_InProduction WHERE BarCode = 'B001'").Rows[0][0].ToString());
            // One record comes from the handover at P01 and one from P02.
            Assert.Equal("2", TestDb.Query("SELECT count(*) FROM TP_PM_ProductionData WHERE BarCode = 'B001'").Rows[0][0].ToString());
        }

        [Fact]
        public void SinglePointStepsRefuseWithTheCheckMessage()
        {
            // B001 starts in the normal way before the switch to single-point mode. It gives the
            // only production record counted at the end.
            AddWorkPiece(1, "B001");
            // 交坯限制周期3天，B002 成型于5天前
            TestDb.Exec("UPDATE TP_MST_Goods SET DeliverLimitCycle = 3; UPDATE TP_PM_GroutingDailyDetail SET GroutingDate = GroutingDate - interval '5 days' WHERE BarCode = 'B002'");
            // The delivery-cycle refusal is a free message that starts with the grouting date, not
            // the barcode-and-reason form.
            Assert.StartsWith("成型日期为", HandOverSinglePoint("B002"));
            Assert.Equal("条码[B001]不可以经过该工序\n\r原因：产品当前所在工序[P01 交坯]之后不能到达该工序", HandOverSinglePoint("B001"));
            // In single-point mode an unknown barcode gets a different message from the '不存在' of
            // the batch mode above.
            Assert.Equal("无效条码", AddWorkPiece(2, "B009"));
            Assert.Equal("1", TestDb.Query("SELECT count(*) FROM TP_PM_ProductionData").Rows[0][0].ToString());
        }

        /// <summary>
        /// W002 is user 3, who is assigned only to P01, so P02 rejects it both by user code and by
        /// user ID.
        /// </summary>
        [Fact]
        public void OnlyProductionUsersOfTheStepAreAccepted()
        {
            Assert.Equal(2, Logic.CheckProcedureUser(2, "W001", TestDb.User).UserID);
            Assert.Equal("生产工号[W002]不是本工序的生产工号。", Logic.CheckProcedureUser(2, "W002", TestDb.User).ErrMsg);
            Assert.Single(Logic.DecideUserInProcedure(2, 2).Tables[0].Rows);
            Assert.Empty(Logic.DecideUserInProcedure(2, 3).Tables[0].Rows);
            Assert.Equal("L1", Logic.GetProcedureDataEntityByID(2, TestDb.User).ProductionlineCode);
        }
    }
}
