/*
 * Exercises kiln-car handling. Pieces are loaded and moved through the kiln steps with
 * AddWorkPiece, cars are checked against a step with CheckKilnCar, and a car's goods are sent back
 * with CheckKilnCarByIntoCar or its second form. Loading can also be undone one barcode at a time.
 * The seed gives three cars with status, goods and data rows, and restarts the KilnCarData
 * sequence at 4 so that new rows do not collide with seeded IDs 1 to 3. Tests assert scan results,
 * return codes and messages, then read the status, goods and data tables directly.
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
    public class KilnCarTests
    {
        public KilnCarTests()
        {
            // Procedure 10 delivers mud, 40 loads cars, 43 supplements them. K01 carries B006 and B008
            // (loaded at 40), K02 is empty, K03 carries B007 (loaded at 40, then supplemented at 43).
            // B009 and B010 are delivered at 10; the line runs 10 → 40 → 45 (into kiln) → 46 (out) → 47 (unloading).
            TestDb.Exec(@"TRUNCATE TP_MST_Goods, TP_MST_Kiln, TP_MST_KilnCar, TP_MST_DataDictionary, TP_MST_GoodsLevel, TP_PM_InProduction,
                TP_PM_ProductionDataIn, TP_PM_ProductionData, TP_PM_KilnCarGoods, TP_PM_KilnCarStatus, TP_PM_KilnCarData,
                TP_PM_GroutingDailyDetail, TP_MST_User, TP_HR_Staff, TP_MST_UserStaff, TP_PC_Procedure, TP_PC_ProcedureFlow,
                TP_PC_ProcedureGoods, TP_PC_ClassesSetting, TP_PC_ClassesDetail, TP_PC_ProductionLine;
INSERT INTO TP_PC_ProductionLine VALUES (1, 'L1', 'Line 1');
ALTER SEQUENCE SEQ_PM_KilnCarData_ID RESTART WITH 4;
INSERT INTO TP_MST_User (UserID, UserCode, UserName, AccountID, IsPublicBody, IsWorker, OrganizationID, ValueFlag) VALUES (1, 'U001', 'Admin', 1, '0', '1', 5, '1');
INSERT INTO TP_HR_Staff (StaffID, AccountID, StaffCode, StaffName, StaffStatus, ValueFlag) VALUES (1, 1, 'S1', 'Admin', 1, '1');
INSERT INTO TP_MST_UserStaff (StaffID, UJobsID, UserID) VALUES (1, 1, 1);
INSERT INTO TP_PC_Procedure (ProcedureID, AccountID, CollectType, DeliverType, IsSpecialRework, ModelType, NodeType, OrganizationID, PieceType,
    ProcedureCode, ProcedureModel, ProductionLineID, ValueFlag) VALUES (40, 1, 1, 1, '0', 1, 2, 5, '1', 'P40', 1, 1, '1'),
    (45, 1, 1, 1, '0', 3, 2, 5, '1', 'P45', 1, 1, '1'), (46, 1, 1, 1, '0', 4, 2, 5, '1', 'P46', 1, 1, '1'), (47, 1, 1, 1, '0', 6, 2, 5, '1', 'P47', 1, 1, '1');
INSERT INTO TP_PC_ProcedureFlow (ProcedureID, ArriveProcedureID, FlowFlag) VALUES (10, 40, 2), (40, 45, 2), (45, 46, 2), (46, 47, 2);
INSERT INTO TP_PC_ProcedureGoods (GoodsID, ProcedureID) VALUES (1, 40), (1, 45), (1, 46), (1, 47);
INSERT INTO TP_MST_Goods (GoodsID, GoodsCode, GoodsName) VALUES (1, 'G-101', 'Basin'), (2, 'G-202', 'Closestool');
INSERT INTO TP_MST_Kiln (KilnID, KilnCode, KilnName) VALUES (1, 'Y1', 'Kiln 1');
INSERT INTO TP_MST_DataDictionary (DictionaryID, DictionaryValue) VALUES (1, 'Upper');
INSERT INTO TP_MST_KilnCar (KilnCarID, AccountID, KilnCarCode, KilnCarName, KilnID, ValueFlag) VALUES
    (1, 1, 'K01', 'Car 1', 1, '1'), (2, 1, 'K02', 'Car 2', 1, '1'), (3, 1, 'K03', 'Car 3', 1, '1');
INSERT INTO TP_PM_InProduction (BarCode, AccountID, GoodsID, GoodsCode, GoodsName, ModelType, ProcedureID, FlowProcedureID,
    InScrapFlag, ProductionDataID, KilnID, KilnCode, KilnCarID, KilnCarCode, KilnCarPosition) VALUES
    ('B006', 1, 1, 'G-101', 'Basin', 1, 40, 40, '0', 105, 1, 'Y1', 1, 'K01', 1),
    ('B008', 1, 2, 'G-202', 'Closestool', 1, 40, 40, '0', 110, 1, 'Y1', 1, 'K01', 1),
    ('B007', 1, 1, 'G-101', 'Basin', 2, 43, 43, '0', 108, 1, 'Y1', 3, 'K03', 1);
INSERT INTO TP_PM_InProduction (BarCode, AccountID, GoodsID, GoodsCode, GoodsName, ModelType, ProcedureID, FlowProcedureID, InScrapFlag,
    ProductionDataID, IsPublicBody) VALUES ('B009', 1, 1, 'G-101', 'Basin', 5, 10, 10, '0', 111, '0'), ('B010', 1, 1, 'G-101', 'Basin', 5, 10, 10, '0', 112, '0');
INSERT INTO TP_PM_ProductionDataIn (ProductionDataID, BarCode, AccountID, ProcedureID, ProcedureModel, ModelType, UserID) VALUES
    (104, 'B006', 1, 10, 1, 5, 2), (105, 'B006', 1, 40, 1, 1, 1), (109, 'B008', 1, 10, 1, 5, 2), (110, 'B008', 1, 40, 1, 1, 1),
    (106, 'B007', 1, 10, 1, 5, 2), (107, 'B007', 1, 40, 1, 1, 1), (108, 'B007', 1, 43, 1, 2, 1);
INSERT INTO TP_PM_KilnCarStatus (KilnCarID, AccountID, KilnCarStatus, KilnID, ProcedureID, ModelType, KilnCarBatchNo) VALUES
    (1, 1, 0, 1, 40, 1, 'BATCH-1'), (3, 1, 0, 1, 43, 2, 'BATCH-3');
INSERT INTO TP_PM_KilnCarGoods (AccountID, BarCode, GoodsID, KilnCarBatchNo, KilnCarID, KilnCarPosition, UserCode) VALUES
    (1, 'B006', 1, 'BATCH-1', 1, 1, 'U001'), (1, 'B008', 2, 'BATCH-1', 1, 1, 'U001'), (1, 'B007', 1, 'BATCH-3', 3, 1, 'U001');
INSERT INTO TP_PM_KilnCarData (KilnCarDataID, AccountID, KilnCarBatchNo, KilnCarID, ProductionLineID, ProcedureID, ProcedureCode,
    ProcedureModel, ModelType, PieceType, KilnCarStatus) VALUES
    (1, 1, 'BATCH-1', 1, 1, 40, 'P40', 1, 1, '1', 0), (2, 1, 'BATCH-3', 3, 1, 40, 'P40', 1, 1, '1', 0),
    (3, 1, 'BATCH-3', 3, 1, 43, 'P43', 1, 2, '1', 0)");
        }

        private static string[] Column(DataTable table, string name)
        {
            return table.Rows.Cast<DataRow>().Select(r => r[name].ToString()).ToArray();
        }

        /// <summary>
        /// Builds a scan table with the columns AddWorkPiece reads, placing every piece on kiln 1
        /// at position 1. The car code "K0" plus the ID gives K01 to K03, matching the seed. Only
        /// the first row's BarcodeScanResult is returned, and an empty result means the piece was
        /// accepted.
        /// </summary>
        private static string AddWorkPiece(int procedureID, params (string Barcode, int KilnCarID)[] pieces)
        {
            DataTable t = new DataTable();
            foreach (string c in new[] { "Barcode", "UserID", "UserCode", "UserName", "Remarks", "KilnID", "KilnCode", "KilnName",
                "KilnCarID", "KilnCarCode", "KilnCarName", "KilnCarPosition" })
                t.Columns.Add(c);
            foreach (var p in pieces)
                t.Rows.Add(p.Barcode, 1, "U001", "Admin", "", 1, "Y1", "Kiln 1", p.KilnCarID, "K0" + p.KilnCarID, "Car " + p.KilnCarID, 1);
            ProcedureEntity procedure;
            // The procedure entity returned through the out parameter is not needed here.
            return PMModuleLogicDAL.AddWorkPiece(procedureID, t, TestDb.User, out procedure).Rows[0]["BarcodeScanResult"].ToString();
        }

        [Fact]
        public void UnloadedCarIsFreeAndLoadsANewBatch()
        {
            // B009 follows the seeded flow 40, 45, 46, 47 on the empty car K02, and every step is
            // accepted.
            foreach (int procedureID in new[] { 40, 45, 46, 47 })
                Assert.Equal("", AddWorkPiece(procedureID, ("B009", 2)));
            // The third column is true once an unloading time is set. The fourth column is the
            // batch number.
            const string car = "select KilnCarStatus, ProcedureID, UnloadingTime is not null, KilnCarBatchNo from ";
            object[] status = TestDb.Query(car + "TP_PM_KilnCarStatus where KilnCarID = 2").Rows[0].ItemArray;
            // After unloading at 47, the car's status is back to 0 at procedure 47 and an
            // unloading time is recorded.
            Assert.Equal(new object[] { "0", "47", "True" }, status.Take(3).Select(v => v.ToString()));
            // The KilnCarData row for step 47 matches the status row, including the batch number.
            Assert.Equal(status, TestDb.Query(car + "TP_PM_KilnCarData where KilnCarID = 2 and ProcedureID = 47").Rows[0].ItemArray);

            Assert.Equal("", AddWorkPiece(40, ("B010", 2)));
            // Loading the unloaded car again starts a batch different from the one it was unloaded
            // with.
            Assert.NotEqual(status[3], TestDb.Query("select KilnCarBatchNo from TP_PM_KilnCarGoods where BarCode = 'B010'").Rows[0][0]);
        }

        [Fact]
        public void NewCarLoadedWithALoadedOneGetsItsOwnBatch()
        {
            // In one call, B009 goes onto K01, which already carries BATCH-1, and B010 goes onto
            // the empty car K02.
            Assert.Equal("", AddWorkPiece(40, ("B009", 1), ("B010", 2)));
            // A piece added to an already loaded car joins that car's existing batch.
            Assert.Equal("BATCH-1", TestDb.Query("select KilnCarBatchNo from TP_PM_KilnCarGoods where BarCode = 'B009'").Rows[0][0]);
            object batch = TestDb.Query("select KilnCarBatchNo from TP_PM_KilnCarStatus where KilnCarID = 2").Rows[0][0];
            // The empty car gets a fresh batch in the same call, and B010's goods row carries that
            // batch.
            Assert.NotEqual("BATCH-1", batch);
            Assert.Equal(batch, TestDb.Query("select KilnCarBatchNo from TP_PM_KilnCarGoods where BarCode = 'B010'").Rows[0][0]);
        }

        [Fact]
        public void LoadedCarIsFoundAndSentBackBeforeLoading()
        {
            var check = Logic.CheckKilnCar(41, "K01", 3, TestDb.User);
            Assert.Equal("", check.ErrMsg);
            // Exactly one car is returned, and it is car 1.
            Assert.Equal(1, Assert.Single(check.KilnCarInfos).KilnCarID);
            Assert.Equal(new[] { "B006", "B008" }, Column(Logic.GetKilnCarGoodsByKilnCarID(1).Tables[0], "Barcode").OrderBy(b => b));
            // The row carries the car code, the kiln code and the dictionary value for position 1.
            Assert.Equal(new object[] { "K01", "Y1", "Upper" }, Logic.GetKilnCarByBarCode("B008").Tables[0].Rows[0].ItemArray);

            // Sending K01 back at step 40 returns 1. Its goods rows are removed, its pieces get
            // model type 5 (the model type of their step 10 records), and loading records 105 and
            // 110 are voided.
            Assert.Equal(1, PMModuleLogicDAL.CheckKilnCarByIntoCar("K01", 40, TestDb.User));
            Assert.Empty(Column(TestDb.Query("select BarCode from TP_PM_KilnCarGoods where KilnCarID = 1"), "BarCode"));
            Assert.Equal(new[] { "5", "5" }, Column(TestDb.Query("select ModelType from TP_PM_InProduction where KilnCarID = 1"), "ModelType"));
            Assert.Equal(new[] { "0", "0" }, Column(TestDb.Query("select ValueFlag from TP_PM_ProductionDataIn where ProductionDataID in (105, 110)"), "ValueFlag"));
        }

        [Fact]
        public void CheckByStepAnswersTheCarsState()
        {
            // K99 is not in the car table.
            Assert.Equal("窑车[K99]在系统中不存在", Logic.CheckKilnCar(41, "K99", 3, TestDb.User).ErrMsg);
            // K02 has no goods rows.
            Assert.Equal("窑车[K02]上没有产品", Logic.CheckKilnCar(41, "K02", 3, TestDb.User).ErrMsg);
            // K01's status is 0, so the check for step 44 is refused; once the status is 1, the
            // same check passes.
            Assert.Equal("窑车[K01]未入窑，不能出窑", Logic.CheckKilnCar(44, "K01", 4, TestDb.User).ErrMsg);
            TestDb.Exec("UPDATE TP_PM_KilnCarStatus SET KilnCarStatus = 1 WHERE KilnCarID = 1");
            // With status 1, loading at step 40 is refused.
            Assert.Equal("窑车[K01]已入窑，不能装车", Logic.CheckKilnCar(40, "K01", 1, TestDb.User).ErrMsg);
            Assert.Equal("", Logic.CheckKilnCar(44, "K01", 4, TestDb.User).ErrMsg);
        }

        [Fact]
        public void IntoCarReturnCodes()
        {
            // An unknown car returns -99, and an empty car returns -98.
            Assert.Equal(-99, PMModuleLogicDAL.CheckKilnCarByIntoCar("K99", 40, TestDb.User));
            Assert.Equal(-98, PMModuleLogicDAL.CheckKilnCarByIntoCar("K02", 40, TestDb.User));
            // K03's status sits at step 43, while step 40 is requested.
            Assert.Equal(-97, PMModuleLogicDAL.CheckKilnCarByIntoCar2("K03", 40, TestDb.User));
            // The second form keeps loading records, and K01's goods have nothing after loading to undo.
            Assert.Equal(-1, PMModuleLogicDAL.CheckKilnCarByIntoCar2("K01", 40, TestDb.User));
            // Both of K01's goods rows remain after the refusal.
            Assert.Equal(2, TestDb.Query("select 1 from TP_PM_KilnCarGoods where KilnCarID = 1").Rows.Count);

            // At step 43, K03's supplement is undone. The car's status falls back to the values of
            // its step 40 data row, and data row 3 is voided.
            Assert.Equal(1, PMModuleLogicDAL.CheckKilnCarByIntoCar2("K03", 43, TestDb.User));
            DataRow status = TestDb.Query("select ProcedureID, ModelType from TP_PM_KilnCarStatus where KilnCarID = 3").Rows[0];
            Assert.Equal(new[] { "40", "1" }, status.ItemArray.Select(v => v.ToString()));
            Assert.Equal("0", TestDb.Query("select ValueFlag from TP_PM_KilnCarData where KilnCarDataID = 3").Rows[0][0]);
        }

        [Fact]
        public void LoadingIsUndoneBarcodeByBarcode()
        {
            var check = Logic.CheckCancelLoadCar(42, "B006", TestDb.User);
            // A successful check returns no message along with the goods code and the car code.
            Assert.Equal(new[] { "", "G-101", "K01" }, new[] { check.ErrMsg, check.GoodsCode, check.KilnCarCode });
            // B007 passed step 43 after loading, so undoing its loading is refused.
            Assert.Equal("条码[B007]装车后已经过其他工序，不能撤销装车", Logic.CheckCancelLoadCar(42, "B007", TestDb.User).ErrMsg);
            // X999 has no in-production row.
            Assert.Equal("条码[X999]不是在产产品", PMModuleLogicDAL.AddCancelLoadCar(42, "X999", TestDb.User));

            Assert.Equal("", PMModuleLogicDAL.AddCancelLoadCar(42, "B006", TestDb.User));
            // K01 still holds B008, so its status row is kept.
            Assert.Single(TestDb.Query("select 1 from TP_PM_KilnCarStatus where KilnCarID = 1").Rows);
            Assert.Equal("", PMModuleLogicDAL.AddCancelLoadCar(42, "B008", TestDb.User));
            // The car is empty now: its loading record is void and it has no state left.
            Assert.Empty(TestDb.Query("select 1 from TP_PM_KilnCarStatus where KilnCarID = 1").Rows);
            Assert.Equal("0", TestDb.Query("select ValueFlag from TP_PM_KilnCarData where KilnCarDataID = 1").Rows[0][0]);
            // Once B006 has been taken off, undoing it again is refused.
            Assert.Equal("条码[B006]没有装车", PMModuleLogicDAL.AddCancelLoadCar(42, "B006", TestDb.User));
        }
    }
}
