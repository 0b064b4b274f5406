/*
 * Exercises in-check sheets against a test database reset before each test. Four barcodes are in
 * production: C001, C002 and C004 at procedure 20 on successive days, and C003 at procedure 10,
 * with C004 carrying model type 1. NewSheet saves a sheet for two users over chosen procedures and
 * dates and reads back its ID; tests then check barcodes, clear them from production, list and
 * void sheets, and compare return codes.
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
    public class InCheckedTests
    {
        public InCheckedTests()
        {
            // Restarting the sequence keeps sheet IDs and numbers the same in every test.
            TestDb.Exec(@"TRUNCATE TP_MST_User, TP_MST_Goods, TP_MST_GoodsType, TP_PC_Procedure, TP_PM_GroutingDailyDetail, TP_PM_InProduction,
                TP_PM_InProduction_Tmp, TP_PM_ProductionDataIn, TP_PM_InChecked, TP_PM_InCheckedDetail, TP_PM_InCheckedUser, TP_MST_SystemSetting;
ALTER SEQUENCE SEQ_PM_InChecked_ID RESTART;
INSERT INTO TP_MST_User (UserID, UserCode, UserName) VALUES (1, 'U001', 'Zhang'), (2, 'U002', 'Li');
INSERT INTO TP_PC_Procedure (ProcedureID, AccountID, ProcedureName) VALUES (10, 1, 'Glazing'), (20, 1, 'Final check');
INSERT INTO TP_PM_GroutingDailyDetail (GroutingDailyDetailID, GroutingDailyID, AccountID, BarCode) VALUES
    (1, 1, 1, 'C001'), (2, 1, 1, 'C002'), (3, 1, 1, 'C003'), (4, 1, 1, 'C004');
INSERT INTO TP_PM_InProduction (BarCode, GoodsID, GoodsCode, AccountID, FlowProcedureID, ProcedureID, ProcedureTime, GroutingDailyDetailID, ModelType) VALUES
    ('C001', 1, 'T100', 1, 20, 20, '2026-12-01 10:00', 1, 0),
    ('C002', 2, 'B200', 1, 20, 20, '2026-12-02 10:00', 2, 0),
    ('C003', 1, 'T100', 1, 10, 10, '2026-12-02 11:00', 3, 0),
    ('C004', 1, 'T100', 1, 20, 20, '2026-12-03 10:00', 4, 1)");
        }

        private static int NewSheet(string procedureIDs, DateTime? start, DateTime? end)
        {
            // The two checkers that the sheet should list.
            DataTable users = new DataTable();
            users.Columns.Add("userid", typeof(int));
            users.Columns.Add("userCode");
            users.Rows.Add(1, "U001");
            users.Rows.Add(2, "U002");
            InProductionEntity e = new InProductionEntity
            {
                ReworkProcedureID = 0, CompleteProcedureName = "Dec check", ProcedureIDS = procedureIDs,
                StartCompleteDate = start, EndCompleteDate = end, UserTable = users
            };
            PMModuleLogicDAL.SaveInChecked(new[] { e }, "year end", TestDb.User);
            // The save result is ignored; the newest ID identifies the sheet.
            return Convert.ToInt32(TestDb.Query("select max(InCheckedID) from TP_PM_InChecked").Rows[0][0]);
        }

        private static string[] Barcodes(DataTable dt)
        {
            // Sorting makes the asserts independent of query order.
            return dt.Rows.Cast<DataRow>().Select(r => r["BarCode"].ToString()).OrderBy(b => b).ToArray();
        }

        [Fact]
        public void SheetIsSavedCheckedListedAndVoided()
        {
            // Procedure 20 over the first two days covers C001 and C002; C004, dated a day later,
            // falls outside.
            int id = NewSheet("20", new DateTime(2026, 12, 1), new DateTime(2026, 12, 2, 23, 59, 0));
            Assert.Equal(1, PMModuleLogicDAL.UpdateInChecked(id, "C001", TestDb.User));
            // C003 sits at procedure 10, not on the sheet, and answers 10.
            Assert.Equal(10, PMModuleLogicDAL.UpdateInChecked(id, "C003", TestDb.User));

            DataSet detail = Logic.GetAllInCheckedDetail(id);
            // The tables hold, in order, unchecked C002, checked C001, and C003 from the failed
            // check.
            Assert.Equal(new[] { "C002" }, Barcodes(detail.Tables[0]));
            Assert.Equal(new[] { "C001" }, Barcodes(detail.Tables[1]));
            Assert.Equal(new[] { "C003" }, Barcodes(detail.Tables[2]));
            Assert.Equal(2, detail.Tables["UserTable"].Rows.Count);
            Assert.Equal(2, Logic.GetInCheckedUserList(id, TestDb.User).Tables[0].Rows.Count);
            string no = Logic.GetInCheckedList(TestDb.User).Tables[0].Rows[0]["InCheckedNo"].ToString();
            Assert.Equal("2/2/3", Logic.GetUpdateInCheckedInfo(no, TestDb.User).Tables["Table1"].Rows[0]["TCount"]);
            Assert.Single(Logic.GetAllInChecked(new InCheckedEntity { InCheckedName = "Dec", BeginDate = new DateTime(2000, 1, 1) }, TestDb.User).Tables[0].Rows);
            // All three procedure-20 barcodes come back with no date limit.
            Assert.Equal(3, Logic.GetInCheckedDetail("20", TestDb.User).Tables[0].Rows.Count);

            Assert.Equal(1, PMModuleLogicDAL.DisableInChecked(id, TestDb.User));
            // Voiding an already voided sheet answers 0.
            Assert.Equal(0, PMModuleLogicDAL.DisableInChecked(id, TestDb.User));
            Assert.Empty(Logic.GetInCheckedList(TestDb.User).Tables[0].Rows);
        }

        [Fact]
        public void CheckedBarcodeIsNotCheckedTwice()
        {
            int id = NewSheet("20", null, null);
            Assert.Equal(1, PMModuleLogicDAL.UpdateInChecked(id, "C001", TestDb.User));
            // Checking C001 again answers -24, checking it as user 2 answers -22, and an unknown
            // barcode answers -2.
            Assert.Equal(-24, PMModuleLogicDAL.UpdateInChecked(id, "C001", TestDb.User));
            Assert.Equal(-22, PMModuleLogicDAL.UpdateInChecked(id, "C001", new Brisalin.LANLEVO.PRD.Service.DataModels.SUserInfo { AccountID = 1, UserID = 2 }));
            Assert.Equal(-2, PMModuleLogicDAL.UpdateInChecked(id, "X999", TestDb.User));
        }

        [Fact]
        public void ClearingRemovesListedBarcodesFromProductionButNotReworkedOnes()
        {
            int id = NewSheet("20", null, null);
            // C004 is on a kiln car (model type 1) and is skipped; X999, last, is not in production and clears nothing
            Assert.Equal(3, PMModuleLogicDAL.SaveClearInChecked(id, "C002,C004,X999", TestDb.User));
            TestDb.Exec("UPDATE TP_PM_InProduction SET IsReworkFlag = '1' WHERE BarCode = 'C001'");
            // A barcode marked as reworked is refused with -1 and stays.
            Assert.Equal(-1, PMModuleLogicDAL.SaveClearInChecked(id, "C001", TestDb.User));
            // C001 is kept because of the rework mark, and C004 because of its model type.
            Assert.Equal(new[] { "C001", "C003", "C004" }, Barcodes(TestDb.Query("select BarCode from TP_PM_InProduction")));
            Assert.Single(TestDb.Query("select 1 from TP_PM_InCheckedDetail where BarCode = 'C002' and InCheckedFlag = '3'").Rows);
        }

        [Fact]
        public void ClearingAllNeedsBothDatesOnceAStartIsGiven()
        {
            int id = NewSheet("20", null, null);
            // A start date without an end answers 0 and clears nothing.
            Assert.Equal(0, PMModuleLogicDAL.SaveClearInCheckedAll(id, "20", "1,2", new DateTime(2026, 12, 1), null, TestDb.User));
            Assert.Equal(8, PMModuleLogicDAL.SaveClearInCheckedAll(id, "20", "1,2", new DateTime(2026, 12, 1), new DateTime(2026, 12, 31), TestDb.User));
            // C001 and C002 are cleared; C003 at procedure 10 and C004 with model type 1 stay.
            Assert.Equal(new[] { "C003", "C004" }, Barcodes(TestDb.Query("select BarCode from TP_PM_InProduction")));
            Assert.Equal(2, TestDb.Query("select 1 from TP_PM_InCheckedDetail where InCheckedFlag = '3'").Rows.Count);
        }
    }
}
