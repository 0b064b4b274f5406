/*
 * Exercises clearing in-production products into TP_PM_InProduction_Tmp and bringing them back,
 * through PMModuleLogicDAL and the report queries of PMModuleLogic. Products are cleared one at a
 * time, as a list, in a filtered bulk run, or in bulk from the trash table. The holding table
 * records the TrashFlag and the deleting user, and a held row can then be reset to its source
 * table or discarded. Return codes and report contents are asserted after each step.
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
    public class InProductionTests
    {
        public InProductionTests()
        {
            // B001, B002 in production (lines 1, 2), B003 waiting for scrap audit, B004 rework, B005 at a
            // kiln-car loading step (model type 1); T001 scrapped into the trash table.
            TestDb.Exec(@"TRUNCATE TP_PM_InProduction, TP_PM_InProductionTrash, TP_PM_InProduction_Tmp, TP_PM_ProductionDataIn,
                TP_PM_ProductionData, TP_PM_ScrapProduct, TP_MST_User, TP_MST_Account, TP_PC_Procedure, TP_SYS_ProcedureModelType,
                TP_MST_GMouldType, TP_PM_GroutingDaily, TP_PM_GroutingDailyDetail, TP_PC_GroutingLineDetail, TP_MST_SystemSetting;
INSERT INTO TP_MST_Account (AccountID) VALUES (1);
INSERT INTO TP_MST_User (UserID, UserCode, UserName) VALUES (1, 'U001', 'User One'), (2, 'U002', 'User Two');
INSERT INTO TP_PC_Procedure (ProcedureID, ProcedureName) VALUES (10, 'Forming'), (20, 'Trimming'), (30, 'Loading');
INSERT INTO TP_SYS_ProcedureModelType (ProcedureModelTypeID) VALUES (1), (6);
INSERT INTO TP_MST_GMouldType (GMouldTypeID, GMouldTypeName) VALUES (1, 'High pressure');
INSERT INTO TP_PM_GroutingDaily (GroutingDailyID) VALUES (1);
INSERT INTO TP_PC_GroutingLineDetail (GroutingLineDetailID) VALUES (1);
INSERT INTO TP_PM_GroutingDailyDetail (GroutingDailyDetailID, GroutingDailyID, BarCode) VALUES (1, 1, 'B001');
INSERT INTO TP_MST_SystemSetting (AccountID, SettingCode, SettingValue) VALUES (1, 'S_PM_015', '0');
INSERT INTO TP_PM_InProduction (BarCode, ProductionLineID, ModelType, GoodsID, UserID, GroutingDailyID, GroutingDailyDetailID,
    GMouldTypeID, GroutingLineDetailID, AccountID, CreateTime, CreateUserID, UpdateTime, UpdateUserID, ProcedureID, ProcedureTime,
    ProductionDataID, InScrapFlag, IsReworkFlag, Remarks) VALUES
    ('B001', 1, 6, 100, 1, 1, 1, 1, 1, 1, TO_DATE('2026-03-01 08:00', 'yyyy-mm-dd hh24:mi'), 1, TO_DATE('2026-03-02', 'yyyy-mm-dd'), 1, 20, TO_DATE('2026-03-02 09:00', 'yyyy-mm-dd hh24:mi'), 12, '0', '0', 'first'),
    ('B002', 2, 6, 101, 2, 1, 1, 1, 1, 1, TO_DATE('2026-03-01 09:00', 'yyyy-mm-dd hh24:mi'), 1, TO_DATE('2026-03-03', 'yyyy-mm-dd'), 1, 20, TO_DATE('2026-03-03 09:00', 'yyyy-mm-dd hh24:mi'), 22, '0', '0', null),
    ('B003', 1, 6, 100, 1, 1, 1, 1, 1, 1, TO_DATE('2026-03-01 10:00', 'yyyy-mm-dd hh24:mi'), 1, TO_DATE('2026-03-04', 'yyyy-mm-dd'), 1, 20, TO_DATE('2026-03-04 09:00', 'yyyy-mm-dd hh24:mi'), 32, '1', '0', null),
    ('B004', 1, 6, 100, 1, 1, 1, 1, 1, 1, TO_DATE('2026-03-01 11:00', 'yyyy-mm-dd hh24:mi'), 1, TO_DATE('2026-03-05', 'yyyy-mm-dd'), 1, 20, TO_DATE('2026-03-05 09:00', 'yyyy-mm-dd hh24:mi'), 42, '0', '1', null),
    ('B005', 1, 1, 100, 1, 1, 1, 1, 1, 1, TO_DATE('2026-03-01 12:00', 'yyyy-mm-dd hh24:mi'), 1, TO_DATE('2026-03-06', 'yyyy-mm-dd'), 1, 30, TO_DATE('2026-03-06 09:00', 'yyyy-mm-dd hh24:mi'), 52, '0', '0', null);
INSERT INTO TP_PM_ProductionDataIn (ProductionDataID, BarCode, ProcedureID, ProcedureName, ModelType, AccountID) VALUES
    (11, 'B001', 10, 'Forming', 6, 1), (12, 'B001', 20, 'Trimming', 5, 1), (21, 'B002', 10, 'Forming', 6, 1), (61, 'T001', 10, 'Forming', 6, 1);
INSERT INTO TP_PM_InProductionTrash (BarCode, ProductionLineID, GoodsID, UserID, GroutingDailyID, GroutingDailyDetailID, GMouldTypeID,
    GroutingLineDetailID, AccountID, ValueFlag, CreateUserID, UpdateUserID, ProcedureID, ProductionDataID, IsPublicBody, Remarks) VALUES
    ('T001', 1, 100, 1, 1, 1, 1, 1, 1, '1', 1, 1, 10, 61, '0', 'scrapped');
INSERT INTO TP_PM_ScrapProduct (ScrapProductID, BarCode, GoodsLevelTypeID, ScrapDate) VALUES (1, 'T001', 8, TO_DATE('2026-03-04', 'yyyy-mm-dd'))");
        }

        private static string[] Barcodes(DataTable table)
        {
            // Barcodes are sorted, so these comparisons ignore the order the query returns.
            return table.Rows.Cast<DataRow>().Select(r => r["BarCode"].ToString()).OrderBy(b => b).ToArray();
        }

        private static string[] Rows(string sql)
        {
            // string.Join calls ToString on each DBNull, which gives an empty string, so a null
            // column shows up as an empty segment between the separators.
            return TestDb.Query(sql).Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToArray();
        }

        [Fact]
        public void ClearedProductIsHeldAndResetBackWithItsProgress()
        {
            Assert.True(PMModuleLogicDAL.SaveClearInproduction("B001", TestDb.User) > 0);
            ServiceResultEntity held = Logic.GetPM2112Data(TestDb.User, new FPM2112_SE { TrashFlag = 0, GooddLevelTypeID = -100 });
            Assert.Equal(new[] { "B001" }, Barcodes(held.Data.Tables[0]));
            // The held row has TrashFlag 0 because it came from the in-production table. It also
            // records user 1 and that user's code.
            Assert.Equal(new[] { "B001|0|1|U001" }, Rows("SELECT BarCode, TrashFlag, DeletedUserID, DeletedUserCode FROM TP_PM_InProduction_Tmp"));
            // Once cleared, B001 no longer appears in the in-production list.
            Assert.Empty(Logic.GetInProductionDataList("B001").Tables[0].Rows);

            Assert.Equal(4, PMModuleLogicDAL.ResetBarCode("B001"));
            // The reset brings back the original row, including its Remarks, with InScrapFlag '0'.
            Assert.Equal(new[] { "B001|first|0" }, Rows("SELECT BarCode, Remarks, InScrapFlag FROM TP_PM_InProduction WHERE BarCode = 'B001'"));
            // S_PM_015 = 0 leaves the model type 5 record out of the progress.
            DataSet progress = Logic.GetInProductionAndProductionData("B001", TestDb.User);
            Assert.Equal(1, progress.Tables[0].Rows[0]["ENDMODE"]);
            // The trailing empty segment comes from a null fourth column on production record 11.
            Assert.Equal(new[] { "11|10|Forming|" }, progress.Tables[1].Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToArray());
            // A second reset returns -1, because B001 is no longer held.
            Assert.Equal(-1, PMModuleLogicDAL.ResetBarCode("B001"));
        }

        [Fact]
        public void ClearRefusesReworkAndScrapAndSkipsLoadSteps()
        {
            // The list is refused as a whole because of the rework barcode B004. The row count
            // below confirms that B001 was not cleared either.
            Assert.Equal(-1, PMModuleLogicDAL.SaveClearInproduction("B001,B004", TestDb.User));
            // B003 has InScrapFlag '1', so it is refused with -2.
            Assert.Equal(-2, PMModuleLogicDAL.SaveClearInproduction("B003", TestDb.User));
            // B005 sits at loading step 30 with model type 1, so nothing is moved and the call
            // returns 0.
            Assert.Equal(0, PMModuleLogicDAL.SaveClearInproduction("B005", TestDb.User));
            Assert.Equal(5, TestDb.Query("SELECT BarCode FROM TP_PM_InProduction").Rows.Count);
        }

        [Fact]
        public void BulkClearsMoveTheFilteredRowsWithTheirProductionRecords()
        {
            RPT010401_SE se = new RPT010401_SE { ProductionLineIDS = "1,2", inscrapflag = 0, IsReworkFlag = 0 };
            Assert.True(PMModuleLogicDAL.SaveClearAllInproduction(TestDb.User, se) > 0);
            // Scrap level type 8 matches T001's scrap record.
            Assert.True(PMModuleLogicDAL.SaveClearAllInproductionTrash(TestDb.User, new FPM2110_SE { GooddLevelTypeID = 8 }) > 0);
            // TrashFlag 1 marks the row that came from the trash table.
            Assert.Equal(new[] { "B001|0", "B002|0", "T001|1" }, Rows("SELECT BarCode, TrashFlag FROM TP_PM_InProduction_Tmp ORDER BY 1"));
            // The seeded production records all belong to cleared barcodes, and those records are
            // removed along with the products.
            Assert.Empty(Rows("SELECT BarCode FROM TP_PM_ProductionDataIn"));

            // A trashed product goes back to the trash table with its production records rebuilt.
            Assert.Equal(3, PMModuleLogicDAL.ResetBarCode("T001"));
            // Only T001 is back in the trash table, with its Remarks kept.
            Assert.Equal(new[] { "T001|scrapped|0" }, Rows("SELECT BarCode, Remarks, IsPublicBody FROM TP_PM_InProductionTrash"));
            Assert.Equal(1, PMModuleLogicDAL.SaveClearAllInproductionTmp(TestDb.User, new FPM2112_SE { TrashFlag = 0, ProductionLineIDS = "2" }));
            // The unknown barcode X9 is ignored, so only B001's held row is discarded.
            Assert.Equal(1, PMModuleLogicDAL.SaveClearInproductionTmp("B001,X9"));
            Assert.Empty(Rows("SELECT BarCode FROM TP_PM_InProduction_Tmp"));
        }

        [Fact]
        public void ReportsFilterByWholeIdsAndDropPendingScrapOnlyWithAFilter()
        {
            // With no filter, the pending-scrap barcode B003 is listed. B005 does not appear in
            // this report.
            Assert.Equal(new[] { "B001", "B002", "B003", "B004" }, Barcodes(Logic.GetPM2108Data(TestDb.User, null).Data.Tables[0]));
            Assert.Equal(new[] { "B001", "B004" }, Barcodes(Logic.GetPM2108Data(TestDb.User, new RPT010401_SE { ProductionLineIDS = "1,12" }).Data.Tables[0]));
            // When nothing matches, Data is null rather than an empty table.
            Assert.Null(Logic.GetPM2108Data(TestDb.User, new RPT010401_SE { Barcode = "X" }).Data);

            // Scrap-date bounds are cut to the day.
            FPM2110_SE trash = new FPM2110_SE { GooddLevelTypeID = 8, ScrapDataStart = new DateTime(2026, 3, 4, 10, 0, 0), ScrapDataEnd = new DateTime(2026, 3, 4, 10, 0, 0) };
            // Both bounds fall on the scrap day at 10:00. Once cut to the day, the scrap date at
            // midnight lies inside the range.
            Assert.Equal(new[] { "T001" }, Barcodes(Logic.GetPM2110Data(TestDb.User, trash).Data.Tables[0]));

            SearchInProductionEntity search = new SearchInProductionEntity { ProcedureIDS = "20", UserIDS = "1", BarCode = "B00", CreateTimeStart = new DateTime(2026, 3, 1, 9, 0, 0) };
            // B001 was created at 08:00, before the 09:00 start. B002 belongs to user 2, and B005
            // is at procedure 30. That leaves B003 and B004.
            Assert.Equal(new[] { "B003", "B004" }, Barcodes(Logic.GetInProductionData(search, TestDb.User).Tables[0]));
        }
    }
}
