/*
 * Exercises semi-finished checks, re-checks, cancels and the day limit on changes through the PM
 * DAL and logic. The constructor places B001 and B003 in production at procedure 11, with B003
 * also on a kiln car. Check builds one check with a single defect at that procedure and one
 * responsible staff member. Category 0 enters a new check, while 1 and 2 act on an existing check
 * whose ID is passed in.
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
    public class SemiCheckTests
    {
        public SemiCheckTests()
        {
            // S_PM_002 is 3 for the account, the day limit the last test relies on. Re-check type
            // 2 supplies the name the cancel lookup returns.
            TestDb.Exec(@"TRUNCATE TP_PM_InProduction, TP_PM_InProductionTrash, TP_PM_SemiCheck, TP_PM_SemiCheckDefect,
                TP_PM_SCDefectResponsible, TP_PM_ScrapProduct, TP_PM_ResponProcedure, TP_PM_ScrapResponsible, TP_MST_User,
                TP_PC_Procedure, TP_MST_GoodsLevel, TP_HR_Staff, TP_MST_SystemSetting, TP_SYS_ReSemiCheckType;
INSERT INTO TP_MST_User (UserID, UserCode, UserName) VALUES (1, 'U001', '张检验'), (3, 'U003', '王修坯');
INSERT INTO TP_PC_Procedure (ProcedureID, ProcedureCode, ProcedureName) VALUES (11, 'P11', '修坯');
INSERT INTO TP_MST_GoodsLevel (GoodsLevelID, AccountID, GoodsLevelTypeID) VALUES (13, 1, 13), (14, 1, 14);
INSERT INTO TP_HR_Staff (StaffID, StaffCode, StaffName) VALUES (501, 'S501', '赵工');
INSERT INTO TP_MST_SystemSetting (AccountID, SettingCode, SettingValue) VALUES (1, 'S_PM_002', '3');
INSERT INTO TP_SYS_ReSemiCheckType VALUES (2, '不合格(返)');
INSERT INTO TP_PM_InProduction (BarCode, ProcedureID, FlowProcedureID, GoodsID, GoodsCode, UserID, AccountID, ProductionDataID, ProductionLineID, IsPublicBody) VALUES
    ('B001', 11, 11, 100, 'G100', 3, 1, 1002, 1, '0'), ('B003', 11, 11, 100, 'G100', 3, 1, 1004, 1, '0');
UPDATE TP_PM_InProduction SET KilnCarID = 9, KilnCarName = '窑车9' WHERE BarCode = 'B003'");
        }

        /// <summary>
        /// Leave semiCheckID at 0 for a new check. Later passes must give the ID of the check they
        /// act on.
        /// </summary>
        private static SemiCheckEntity Check(string barcode, int category, string semiCheckType, string reSemiCheckType, int semiCheckID = 0)
        {
            SemiCheckDefectEntity defect = new SemiCheckDefectEntity
            {
                DefectID = 31, DefectCode = "D31", DefectName = "裂纹", DefectProcedureID = 11, DefectUserID = 3, DefectUserCode = "U003",
                DefectResponsibles = new List<SemiCheckResponsibleEntity> { new SemiCheckResponsibleEntity { StaffID = 501, UserID = 3, UJobsID = 7, SJobsID = 7, StaffStatus = 1 } }
            };
            return new SemiCheckEntity
            {
                SemiCheckID = semiCheckID, BarCode = barcode, SemiCheckCategory = category, SemiCheckType = semiCheckType, ReSemiCheckType = reSemiCheckType,
                SemiCheckUserID = 1, SemiCheckUserCode = "U001", ReworkProcedureID = 11, SemiCheckDefects = new List<SemiCheckDefectEntity> { defect }
            };
        }

        [Fact]
        public void CheckedForReworkThenFailedAtReCheckAndCancelled()
        {
            // A null Message means success. The barcode then reads back as the check ID with a
            // rework message, and the re-check lookup finds the same ID.
            Assert.Null(PMModuleLogicDAL.AddSemiCheck(new[] { Check("B001", 0, "1", null) }, TestDb.User).Message);
            ServiceResultEntity state = Logic.SemiCheckBarcode("B001", TestDb.User);
            Assert.Equal("返工", state.Message);
            int id = Convert.ToInt32(state.Result);
            Assert.Equal(id, Convert.ToInt32(Logic.ReSemiCheckBarcode("B001", TestDb.User).Result));

            // The read joins in names for the rework procedure, the defect user and the
            // responsible staff member.
            DataSet ds = Logic.GetSemiCheckByID(id);
            Assert.Equal("修坯", ds.Tables["TP_PM_SemiCheck"].Rows[0]["ReworkProcedureName"]);
            Assert.Equal("王修坯", ds.Tables["TP_PM_SemiCheckDefect"].Rows[0]["DefectUserName"]);
            Assert.Equal("赵工", ds.Tables["TP_PM_SCDefectResponsible"].Rows[0]["StaffName"]);

            // A failed re-check moves the item to the trash as level type 14 with a type 3 scrap record.
            Assert.Null(PMModuleLogicDAL.AddSemiCheck(new[] { Check("B001", 1, null, "2", id) }, TestDb.User).Message);
            Assert.Equal("14", TestDb.Query("SELECT GoodsLevelTypeID FROM TP_PM_InProductionTrash WHERE BarCode = 'B001'").Rows[0][0].ToString());
            // Cancel reports the check ID together with the name of re-check type 2.
            ServiceResultEntity cancel = Logic.CancelSemiCheckBarcode("B001", TestDb.User);
            Assert.Equal((id, "不合格(返)"), (Convert.ToInt32(cancel.Result), cancel.Message));

            // Category 2 on the same check undoes the failure. The piece is back in production
            // flagged for rework, and its type 3 scrap record is flagged '0'.
            Assert.Null(PMModuleLogicDAL.AddSemiCheck(new[] { Check("B001", 2, null, "2", id) }, TestDb.User).Message);
            Assert.Equal("1", TestDb.Query("SELECT IsReworkFlag FROM TP_PM_InProduction WHERE BarCode = 'B001'").Rows[0][0].ToString());
            Assert.Equal("0", TestDb.Query("SELECT ValueFlag FROM TP_PM_ScrapProduct WHERE ScrapType = 3").Rows[0][0].ToString());
        }

        [Fact]
        public void BarcodeNotInTheSemiFinishedStateIsRefused()
        {
            // B003 is on a kiln car, so its state lookup gives -3 and a new check is refused with
            // a message naming the car. An unknown barcode gives -1.
            Assert.Equal(-3, Logic.SemiCheckBarcode("B003", TestDb.User).Result);
            Assert.Equal("条码[B003]已经在窑车[窑车9]", PMModuleLogicDAL.AddSemiCheck(new[] { Check("B003", 0, "1", null) }, TestDb.User).Message);
            Assert.Equal(-1, Logic.SemiCheckBarcode("B999", TestDb.User).Result);
            Assert.Equal("条码[B999]没有半成品检验", Logic.CancelSemiCheckBarcode("B999", TestDb.User).Message);
        }

        [Fact]
        public void AccountSettingLimitsTheDaysForAChange()
        {
            // The account's 3 days replace the 30 passed in.
            ServiceResultEntity old = Logic.BarcodeAllowCancel(DateTime.Today.AddDays(-3), 30, "S_PM_002", TestDb.User);
            // The limit counts whole days: a check three days old is refused with a message that
            // starts with its date, while one two days old is allowed.
            Assert.Equal(-1, old.Result);
            Assert.StartsWith("半检日期为" + DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd"), old.Message);
            Assert.Equal(1, Logic.BarcodeAllowCancel(DateTime.Today.AddDays(-2), 30, "S_PM_002", TestDb.User).Result);
        }
    }
}
