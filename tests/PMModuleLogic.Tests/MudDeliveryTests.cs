/*
 * Covers handing cast bodies over at the first step, mud delivery, and the checks around it:
 * undoing a hand-over, dry repair, recycling, the special-repair, recycling and refire flags, and
 * the public-body flag. Hand-over dates are seeded relative to today, so the S_PM_011 undo window
 * of 2 days separates B003 (today) from B004 (five days ago). Results come back either as the
 * first row of a DataSet with a message column or as integer codes from PMModuleLogicDAL.
 */
using System;
using System.Data;
using Brisalin.LANLEVO.PRD.Service.PMModuleLogic;
using Xunit;
using Logic = Brisalin.LANLEVO.PRD.Service.PMModuleLogic.PMModuleLogic;

namespace PMModuleLogic.Tests
{
    public class MudDeliveryTests
    {
        public MudDeliveryTests()
        {
            // Dates are taken from DateTime.Today when each test instance is built, so the window
            // check holds on any run date.
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            string old = DateTime.Today.AddDays(-5).ToString("yyyy-MM-dd");
            // Procedure 10 delivers mud (first node), 20 repairs dry bodies, 30 marks recycling.
            // B001/B002 are cast, B003 was handed over today, B004 five days ago, B005 is scrapped, B006 finished.
            TestDb.Exec(@"TRUNCATE TP_MST_User, TP_MST_Goods, TP_MST_Logo, TP_PC_Procedure, TP_PC_ProcedureGoods, TP_PM_GroutingDaily,
                TP_PM_GroutingDailyDetail, TP_PM_UsedBarCode, TP_PM_InProduction, TP_PM_ProductionDataIn, TP_PM_ProductionData,
                TP_PM_InProductionTrash, TP_PM_ScrapProduct, TP_MST_SystemSetting, TP_PM_BarCodeRecord, TP_PM_FinishedProduct, TP_PC_ProcedureFlow;
INSERT INTO TP_MST_User (UserID, UserCode, UserName, AccountID) VALUES (2, 'C002', 'Li', 1);
INSERT INTO TP_MST_Goods (GoodsID, GoodsCode, GoodsName, DeliverLimitCycle) VALUES (1, 'G-101', 'Basin', 3), (2, 'G-202', 'Closestool', 0);
INSERT INTO TP_PC_Procedure (ProcedureID, AccountID, NodeType, ModelType, ValueFlag, BarCodeFlag) VALUES
    (10, 1, 1, 5, '1', 0), (20, 1, 2, 8, '1', 0), (30, 1, 2, 7, '1', 0);
INSERT INTO TP_PC_ProcedureGoods (GoodsID, ProcedureID) VALUES (1, 10), (2, 10), (1, 20), (1, 30);
INSERT INTO TP_PM_GroutingDaily (GroutingDailyID, AccountID) VALUES (1, 1);
INSERT INTO TP_PM_GroutingDailyDetail (GroutingDailyDetailID, GroutingDailyID, AccountID, BarCode, GoodsID, GoodsCode, GoodsName,
    UserID, UserCode, GroutingCount, GroutingMouldCode, IsPublicBody, BeginningFlag, DeliverFlag, DeliverTime, ValueFlag) VALUES
    (1, 1, 1, 'B001', 1, 'G-101', 'Basin', 2, 'C002', 5, 'M-7', '0', '0', '0', NULL, '1'),
    (2, 1, 1, 'B002', 2, 'G-202', 'Closestool', 2, 'C002', 6, 'M-8', '0', '0', '0', NULL, '1'),
    (3, 1, 1, 'B003', 1, 'G-101', 'Basin', 2, 'C002', 7, 'M-7', '0', '1', '1', TO_DATE('" + today + @"', 'yyyy-mm-dd'), '1'),
    (4, 1, 1, 'B004', 1, 'G-101', 'Basin', 2, 'C002', 8, 'M-7', '0', '1', '1', TO_DATE('" + old + @"', 'yyyy-mm-dd'), '1'),
    (5, 1, 1, 'B005', 1, 'G-101', 'Basin', 2, 'C002', 9, 'M-7', '0', '1', '1', TO_DATE('" + old + @"', 'yyyy-mm-dd'), '1'),
    (6, 1, 1, 'B006', 1, 'G-101', 'Basin', 2, 'C002', 4, 'M-7', '0', '1', '1', TO_DATE('" + old + @"', 'yyyy-mm-dd'), '1');
INSERT INTO TP_PM_UsedBarCode (AccountID, BarCode, BarCodeStatus, GroutingDailyDetailID) VALUES
    (1, 'B001', 1, 1), (1, 'B002', 1, 2), (1, 'B003', 3, 3), (1, 'B004', 3, 4), (1, 'B005', 2, 5), (1, 'B006', 3, 6);
INSERT INTO TP_PM_InProduction (BarCode, AccountID, GoodsID, GoodsCode, ModelType, ProcedureID, FlowProcedureID, IsPublicBody,
    SpecialRepairFlag, ProductionDataID) VALUES
    ('B003', 1, 1, 'G-101', 5, 10, 10, '0', '0', 101), ('B004', 1, 1, 'G-101', 5, 10, 10, '0', '0', 102);
INSERT INTO TP_PM_ProductionDataIn (ProductionDataID, BarCode, AccountID, ProcedureID, ModelType, UserID, IsReFire) VALUES
    (101, 'B003', 1, 10, 5, 2, '0'), (102, 'B004', 1, 10, 5, 2, '1');
INSERT INTO TP_PM_InProductionTrash (BarCode, GoodsID, IsPublicBody, SpecialRepairFlag) VALUES ('B005', 1, '0', '1');
INSERT INTO TP_PM_ScrapProduct (ScrapProductID, BarCode, AccountID, GoodsID, GoodsLevelTypeID, ValueFlag, RecyclingFlag, AuditStatus, ScrapType)
    VALUES (1, 'B005', 1, 1, 8, '1', '0', 1, 0);
INSERT INTO TP_PM_FinishedProduct (BarCode, AccountID, GoodsID, GoodsCode) VALUES ('B006', 1, 1, 'G-101');
INSERT INTO TP_MST_SystemSetting (AccountID, SettingCode, SettingValue) VALUES (1, 'S_PM_011', '2'), (1, 'S_PM_017', '1')");
        }

        private static DataRow Row(DataSet ds)
        {
            // Each check used here returns a single row, so the first row of the first table is
            // the result.
            return ds.Tables[0].Rows[0];
        }

        [Fact]
        public void BodyHandOverIsCheckedAndUndone()
        {
            // B001 has been cast but not handed over, so there is no prompt. The row carries the
            // caster, the mould, and goods 1's DeliverLimitCycle of 3 as a string.
            DataRow row = Row(Logic.CheckBarcodeDeliverMud(10, "B001", TestDb.User));
            Assert.Equal("", row["PromptMessage"]);
            Assert.Equal(new object[] { "G-101", "C002", "Li", "M-7", "3" },
                new[] { row["GoodsCode"], row["GroutingUserCode"], row["GroutingUserName"], row["MouldCode"], row["DeliverLimitCycle"] });

            // B003 was handed over today, inside the window, so the undo succeeds. Its
            // in-production row is deleted, both detail flags return to '0', and record 101 is
            // voided.
            Assert.True(Convert.ToInt32(PMModuleLogicDAL.AddChancelDeliverMudBarCode("B003", TestDb.User).Result) > 0);
            Assert.Equal(0, Convert.ToInt32(TestDb.Query("select count(*) from TP_PM_InProduction where BarCode = 'B003'").Rows[0][0]));
            DataRow detail = TestDb.Query("select BeginningFlag, DeliverFlag from TP_PM_GroutingDailyDetail where BarCode = 'B003'").Rows[0];
            Assert.Equal(new object[] { "0", "0" }, detail.ItemArray);
            Assert.Equal("0", TestDb.Query("select ValueFlag from TP_PM_ProductionDataIn where ProductionDataID = 101").Rows[0][0]);
        }

        [Fact]
        public void UnknownScrappedAndLateBarcodesAreRefused()
        {
            Assert.Equal("无效条码[X999]", Row(Logic.CheckBarcodeDeliverMud(10, "X999", TestDb.User))["PromptMessage"]);
            // detailId is passed by ref. It stays null when a barcode is refused and is set to the
            // grouting detail ID on success, which is 2 for B002.
            int? detailId = null;
            // B005 has a scrap record and a row in the trash table.
            Assert.Equal("产品已成型报损", Row(Logic.CheckBarcodeDeliverMudSinglePoint(10, "B005", TestDb.User, ref detailId))["PromptMessage"]);
            Assert.Null(detailId);
            Assert.Equal("", Row(Logic.CheckBarcodeDeliverMudSinglePoint(10, "B002", TestDb.User, ref detailId))["PromptMessage"]);
            Assert.Equal(2, detailId);

            // S_PM_011 allows an undo for 2 days; B004 was handed over 5 days ago.
            Assert.Equal(-200, Convert.ToInt32(PMModuleLogicDAL.AddChancelDeliverMudBarCode("B004", TestDb.User).Result));
            // An unknown barcode returns -1.
            Assert.Equal(-1, Convert.ToInt32(PMModuleLogicDAL.AddChancelDeliverMudBarCode("X999", TestDb.User).Result));
            // The refused undo leaves B004 in production.
            Assert.Equal(1, Convert.ToInt32(TestDb.Query("select count(*) from TP_PM_InProduction where BarCode = 'B004'").Rows[0][0]));
        }

        [Fact]
        public void FirstStepRefusesBegunBodiesThatLeftProduction()
        {
            // B005 has begun production but sits in the trash table, while B006 is in the
            // finished-product table. The message comes in the errorInfo column here.
            Assert.Equal("条码[B005]不可以经过该工序\n\r原因：产品不在生产中", Row(Logic.CheckBarcodeDeliverMud(10, "B005", TestDb.User))["errorInfo"]);
            Assert.Equal("条码[B006]不可以经过该工序\n\r原因：产品已完成生产", Row(Logic.CheckBarcodeDeliverMud(10, "B006", TestDb.User))["errorInfo"]);
            // B004, back from dry repair, is due at mud delivery again.
            TestDb.Exec(@"UPDATE TP_PM_InProduction SET FlowProcedureID = 20 WHERE BarCode = 'B004';
INSERT INTO TP_PC_ProcedureFlow (ProcedureID, ArriveProcedureID, FlowFlag) VALUES (20, 10, 2)");
            // After moving FlowProcedureID to 20 and adding the flow from 20 to 10, B004 passes
            // the first step again.
            Assert.Equal("", Row(Logic.CheckBarcodeDeliverMud(10, "B004", TestDb.User))["errorInfo"]);
        }

        [Fact]
        public void DryRepairTakesOnlyScrappedBodiesOfTheStep()
        {
            // B005 is scrapped, and its goods 1 is configured at step 20. PROPERTYVALUE1 carries
            // the caster code and PROPERTYVALUE4 the mould code.
            DataRow ok = Row(Logic.CheckDryRepairBarcode(20, "B005", TestDb.User));
            Assert.Equal(new object[] { "", "G-101", "C002", "M-7" }, new[] { ok["RESULTMSG"], ok["GOODSCODE"], ok["PROPERTYVALUE1"], ok["PROPERTYVALUE4"] });
            // B004 is still in production.
            Assert.Equal("条码[B004]在产，不能干补", Row(Logic.CheckDryRepairBarcode(20, "B004", TestDb.User))["RESULTMSG"]);
            // Goods 2 has no TP_PC_ProcedureGoods row for step 20.
            Assert.Equal("条码[B002]不可以经过该工序\n\r原因：条码对应的产品编码[G-202]没有在该工序中配置",
                Row(Logic.CheckDryRepairBarcode(20, "B002", TestDb.User))["RESULTMSG"]);
            Assert.Equal("无效条码[X999]", Row(Logic.CheckDryRepairBarcode(20, "X999", TestDb.User))["RESULTMSG"]);
        }

        [Fact]
        public void RecyclingAndFlagsFollowTheScrapAndProductionRecords()
        {
            // B005 is scrapped and handed over, so every recycling check passes with an empty
            // Description.
            Assert.Equal("", Row(Logic.CheckRecydingFlagBarcode(30, "B005", TestDb.User))["Description"].ToString());
            // B004 is refused because it is in production.
            Assert.Equal("在产产品不能回收", Row(Logic.CheckRecydingFlagBarcode(30, "B004", TestDb.User))["Description"]);
            // B001 is refused because it was never handed over.
            Assert.Equal("条码[B001]未交坯，不能回收", Row(Logic.CheckRecydingFlagBarcode(30, "B001", TestDb.User))["Description"]);

            // 1 matches SpecialRepairFlag '1' on B005's trash row, and 0 matches RecyclingFlag '0'
            // on its scrap record.
            Assert.Equal(1, Logic.GetSpecialRepairflagByBarcode("B005", TestDb.User));
            Assert.Equal(0, Logic.GetRecyclingflagByBarcode("B005", TestDb.User));
            // Record 102 carries IsReFire '1'.
            Assert.Equal("1", Row(Logic.GetReFine("B004"))["IsReFire"]);
        }

        [Fact]
        public void RecyclingStepRefusesAScrapTypeWhoseRecoveryIsOff()
        {
            // B005 passes every recycling check, but recovery of scrapped pieces (S_PM_017) is off.
            TestDb.Exec(@"UPDATE TP_PC_Procedure SET CollectType = 1 WHERE ProcedureID = 30;
UPDATE TP_MST_SystemSetting SET SettingValue = '0' WHERE SettingCode = 'S_PM_017'");
            // The scan table holds the columns AddWorkPiece reads for this step, with an empty
            // LogoID.
            DataTable scan = new DataTable();
            foreach (string c in new[] { "Barcode", "UserID", "UserCode", "UserName", "LogoID" })
                scan.Columns.Add(c);
            scan.Rows.Add("B005", 2, "C002", "Li", "");
            Assert.Equal("系统参数产品回收-报损未启用",
                PMModuleLogicDAL.AddWorkPiece(30, scan, TestDb.User, out _).Rows[0]["BarcodeScanResult"]);
            // The refused scan leaves B005 out of production.
            Assert.Equal(0, Convert.ToInt32(TestDb.Query("select count(*) from TP_PM_InProduction where BarCode = 'B005'").Rows[0][0]));
            // It also leaves the scrap record's RecyclingFlag unchanged.
            Assert.Equal("0", TestDb.Query("select RecyclingFlag from TP_PM_ScrapProduct where BarCode = 'B005'").Rows[0][0]);
        }

        [Fact]
        public void PublicBodyIsFlaggedOnce()
        {
            // B004 is handed over and in production, so it is flagged, and the flag is written to
            // its grouting detail.
            Assert.True(PMModuleLogicDAL.AddPublicBodyProduct("B004", TestDb.User) > 0);
            Assert.Equal("1", TestDb.Query("select IsPublicBody from TP_PM_GroutingDailyDetail where BarCode = 'B004'").Rows[0][0]);
            // Flagging B004 a second time returns -2.
            Assert.Equal(-2, PMModuleLogicDAL.AddPublicBodyProduct("B004", TestDb.User));
            // B001 has no in-production row and returns -1.
            Assert.Equal(-1, PMModuleLogicDAL.AddPublicBodyProduct("B001", TestDb.User));
        }
    }
}
