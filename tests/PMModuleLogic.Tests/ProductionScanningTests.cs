using System;
using System.Data;
using System.Linq;
using Brisalin.LANLEVO.PRD.Service.PMModuleLogic;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Xunit;

namespace PMModuleLogic.Tests
{
    public class ProductionScanningTests
    {
        public ProductionScanningTests()
        {
            AppDomain.CurrentDomain.FirstChanceException += (o, e) => Console.Error.WriteLine("FCE " + e.Exception.GetType().Name + ": " + e.Exception.Message + "\n" + new System.Diagnostics.StackTrace(1, true).ToString().Split('\n').Where(l => l.Contains("/src/")).Take(1).Aggregate("", (a, b) => a + b + "\n"));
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
  (4, 1, 1, '0', 1, 1, 4, '0', 0, 0, '1', 3, 5, '1', 'P04', '成品', 1, 1, '1');
INSERT INTO TP_PC_ProcedureFlow (ProcedureID, ArriveProcedureID, FlowFlag) VALUES (1, 2, 2), (2, 3, 2), (3, 4, 2);
INSERT INTO TP_PC_ProcedureGoods (GoodsID, ProcedureID) VALUES (1, 1), (1, 2), (1, 3), (1, 4), (2, 1);
INSERT INTO TP_PC_ProcedureUser (ProcedureID, UserID) VALUES (1, 2), (2, 2), (3, 2), (4, 2), (1, 3);
INSERT INTO TP_PM_GroutingDaily (GroutingDailyID, AccountID, GroutingDate, GroutingLineID, GroutingLineCode, ValueFlag, UserID, UserCode)
  VALUES (1, 1, oracle.trunc(oracle.sysdate()), 1, 'GL1', '1', 2, 'W001');
INSERT INTO TP_PM_GroutingDailyDetail (GroutingDailyDetailID, GroutingDailyID, GroutingLineID, GroutingLineCode, GroutingDate, UserID, UserCode,
  GroutingLineName, GMouldTypeID, CanManyTimes, GroutingLineDetailID, ClassesSettingID, MouldCode, GoodsID, GoodsCode, GoodsName, GroutingMouldCode, GroutingCount, GroutingFlag, AccountID, ValueFlag, BarCode, BeginningFlag, IsPublicBody, SpecialRepairFlag)
  VALUES (1, 1, 1, 'GL1', oracle.trunc(oracle.sysdate()), 2, 'W001', '一号成型线', 1, '0', 11, 1, 'MD1', 1, 'G1', '坐便器', 'GM1', 3, '1', 1, '1', 'B001', '0', '0', '0'),
         (2, 1, 1, 'GL1', oracle.trunc(oracle.sysdate()), 2, 'W001', '一号成型线', 1, '0', 12, 1, 'MD2', 1, 'G1', '坐便器', 'GM2', 3, '1', 1, '1', 'B002', '0', '0', '0'),
         (3, 1, 1, 'GL1', oracle.trunc(oracle.sysdate()), 2, 'W001', '一号成型线', 1, '0', 13, 1, 'MD3', 2, 'G2', '洗面盆', 'GM3', 3, '1', 1, '1', 'B003', '0', '0', '0');
INSERT INTO TP_PM_UsedBarCode (AccountID, BarCode, BarCodeStatus, GroutingDailyDetailID) VALUES (1, 'B001', 1, 1), (1, 'B002', 1, 2), (1, 'B003', 1, 3)");
        }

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
            return r.Rows[0]["BarcodeScanResult"].ToString();
        }

        [Fact]
        public void BarcodesMoveThroughTheLine()
        {
            Assert.Equal("", AddWorkPiece(1, "B001", "B002"));
            Assert.Equal("", AddWorkPiece(2, "B001", "B002"));
        }
    }
}
