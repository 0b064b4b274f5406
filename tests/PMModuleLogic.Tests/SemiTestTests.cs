/*
 * Exercises the save, listing, detail lookup, audit and delete paths for inspection sheets against
 * the live database that TestDb points at. Each sheet has detail rows, one per grouting user and
 * goods item, and each detail row can have defect rows. xUnit builds a new instance for every
 * test, so the constructor empties the sheet tables and reseeds users, user-to-staff links and
 * defect names each time. Add builds one sheet with two details and saves it; an empty return
 * string means success, and otherwise the string is the error message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Brisalin.LANLEVO.PRD.Service.PMModuleLogic;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Xunit;
using Logic = Brisalin.LANLEVO.PRD.Service.PMModuleLogic.PMModuleLogic;

namespace PMModuleLogic.Tests
{
    public class SemiTestTests
    {
        public SemiTestTests()
        {
            // User 9 is left out of TP_MST_UserStaff on purpose so that
            // TesterWithoutStaffSavesNothing can check the failure when a tester has no staff
            // link.
            TestDb.Exec(@"TRUNCATE TP_PM_SemiTest, TP_PM_SemiTestDetail, TP_PM_SemiTestDefect, TP_PM_SemiTestStaff, TP_PM_SemiTestGStaff,
                TP_MST_User, TP_MST_UserStaff, TP_MST_Defect;
INSERT INTO TP_MST_User (UserID, UserCode, UserName) VALUES (1, 'U001', '张检验'), (2, 'U002', '李成型'), (4, 'U004', '孙成型');
INSERT INTO TP_MST_UserStaff (StaffID, UserID) VALUES (501, 1), (502, 2), (503, 4);
INSERT INTO TP_MST_Defect (DefectID, DefectCode, DefectName) VALUES (31, 'D31', '裂纹'), (32, 'D32', '变形')");
        }

        private static string Add(int testUserID)
        {
            // The first detail has two defects and the second has none, so the list totals and
            // defect lookups below can be traced to these numbers.
            SemiTestEntity sheet = new SemiTestEntity
            {
                SemiTestType = 1, TestDate = DateTime.Today, TestUserID = testUserID, AuditStatus = 0, ValueFlag = 1, Remarks = "白班抽检",
                SemiTestDetails = new List<SemiTestDetailEntity>
                {
                    new SemiTestDetailEntity { GroutingUserID = 2, GoodsID = 100, GoodsCode = "G100", TestNum = 20, ScrapNum = 2,
                        SemiTestDefects = new List<SemiTestDefectEntity> { new SemiTestDefectEntity { DefectID = 31, DefectNum = 1 }, new SemiTestDefectEntity { DefectID = 32, DefectNum = 1 } } },
                    new SemiTestDetailEntity { GroutingUserID = 4, GoodsID = 101, GoodsCode = "G101", TestNum = 15, ScrapNum = 0 }
                }
            };
            return PMModuleLogicDAL.AddSemiTest(new[] { sheet }, TestDb.User);
        }

        [Fact]
        public void SheetSavedListedReadAuditedAndDeleted()
        {
            Assert.True(string.IsNullOrEmpty(Add(1)));
            // TestUserIDS is a comma-separated list; user 5 does not exist, so the only sheet
            // matched is the one tested by user 1.
            DataRow sheet = Logic.SearchSemiTestList(new SemiTestEntity { TestUserIDS = "1,5", beginDate = DateTime.Today }, TestDb.User).Tables[0].Rows[0];
            // The list sums the detail rows: TestNum 20 + 15 = 35 and ScrapNum 2 + 0 = 2.
            Assert.Equal((35m, 2m), ((decimal)sheet["TestNum"], (decimal)sheet["ScrapNum"]));
            int id = Convert.ToInt32(sheet["SemiTestID"]);

            DataTable details = Logic.SearchSemiTestInfo(id, TestDb.User).Tables[0];
            // The grouting user's name is resolved through TP_MST_User: user 2 is the first
            // detail's grouting user.
            Assert.Equal("李成型", details.Rows[0]["GroutingUserName"]);
            DataTable defects = Logic.SearchSemiTestDetailInfo(Convert.ToInt32(details.Rows[0]["SemiTestDetailID"]), TestDb.User).Tables[0];
            Assert.Equal(new object[] { "裂纹", "变形" }, new[] { defects.Rows[0]["DefectName"], defects.Rows[1]["DefectName"] });
            // Filtering by grouting user 4 for today matches only the second detail, which is
            // goods G101.
            SemiTestDetailEntity se = new SemiTestDetailEntity { GroutingUserIDS = "4", SemiTestDateStart = DateTime.Today, SemiTestDateEnd = DateTime.Today };
            Assert.Equal("G101", Logic.GetSearchSemiTestListModule(se, TestDb.User).Tables[0].Rows[0]["GoodsCode"]);

            // GetSemiTestByID names each returned table after its database table.
            Assert.Equal(2, Logic.GetSemiTestByID(id).Tables["TP_PM_SemiTestDetail"].Rows.Count);
            Assert.Equal(5, PMModuleLogicDAL.DeleteSemiTestDataByID(id));
            // An empty filter still finds no rows, which confirms that the delete removed the
            // sheet.
            Assert.Empty(Logic.SearchSemiTestList(new SemiTestEntity(), TestDb.User).Tables[0].Rows);
        }

        [Fact]
        public void TimeStampReadBeforeAnAuditIsRefused()
        {
            // The stored stamp is set one day in the past, so any later update gives it a
            // different value.
            TestDb.Exec("INSERT INTO TP_PM_SemiTest (SemiTestID, AccountID, ValueFlag, OPTimeStamp) VALUES (7, 1, '1', sysdate() - 1)");
            DateTime stamp = (DateTime)Logic.GetSemiTestByID(7).Tables["TP_PM_SemiTest"].Rows[0]["OPTimeStamp"];
            // A result of 0 means the stamp read back still matches the stored one.
            Assert.Equal(0, PMModuleLogicDAL.ValidateOPTimeStamp(7, stamp));
            Assert.Equal(1, PMModuleLogicDAL.UpdateSemiTestByID(7, 1, TestDb.User));
            // The audit update changed OPTimeStamp, so the earlier stamp is now refused with -1.
            Assert.Equal(-1, PMModuleLogicDAL.ValidateOPTimeStamp(7, stamp));
            // Sheet 8 does not exist, so no row is updated.
            Assert.Equal(0, PMModuleLogicDAL.UpdateSemiTestByID(8, 1, TestDb.User));
        }

        [Fact]
        public void TesterWithoutStaffSavesNothing()
        {
            Assert.Equal("半检员工保存失败。", Add(9));
            // The header row is gone too, so a failed staff save leaves no part of the sheet
            // behind.
            Assert.Empty(TestDb.Query("SELECT 1 FROM TP_PM_SemiTest").Rows);
        }
    }
}
