/*
 * Runs scrap entry, change, audit and undo through the PM DAL and logic, then checks result codes,
 * written rows and the answers of the scrap checks. The constructor puts B001 and B002 in
 * production at procedure 20 and B003 at procedure 22. It adds scan-in record 1001 by user 2 for
 * B001 and setting S_PM_012 for the account. Scrap builds an entity with a fine of 100, and Staff
 * builds responsible entries for B001 under one user. The main test chains add, change, audit and
 * undo on a single scrap record.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.Service.PMModuleLogic;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Xunit;
using Logic = Brisalin.LANLEVO.PRD.Service.PMModuleLogic.PMModuleLogic;

namespace PMModuleLogic.Tests
{
    public class ScrapProductTests
    {
        public ScrapProductTests()
        {
            // The two users get different purview rows of type 10, and the check test relies on
            // that to get a different answer for user 2.
            TestDb.Exec(@"TRUNCATE TP_PM_InProduction, TP_PM_InProductionTrash, TP_PM_ScrapProduct, TP_PM_ScrapResponsible,
                TP_PM_ResponProcedure, TP_PM_ProductionDataIn, TP_PM_ProductionData, TP_PC_Procedure, TP_MST_User, TP_MST_UserPurview,
                TP_PM_ProductSuspend, TP_PM_GroutingDailyDetail, TP_MST_SystemSetting;
INSERT INTO TP_MST_User (UserID, UserCode, UserName) VALUES (1, 'U001', 'User One'), (2, 'U002', 'User Two');
INSERT INTO TP_MST_UserPurview (UserID, PurviewType, PurviewID) VALUES (1, 10, -1), (2, 10, 21);
INSERT INTO TP_PC_Procedure (ProcedureID, ProcedureCode, ProcedureName, ModelType) VALUES (20, 'P20', 'Fettling', 4), (22, 'P22', 'Kiln loading', 1);
INSERT INTO TP_PM_GroutingDailyDetail (GroutingDailyDetailID, GroutingDailyID, BarCode, AccountID) VALUES (101, 1, 'B001', 1), (102, 1, 'B002', 1);
INSERT INTO TP_PM_ProductionDataIn (ProductionDataID, BarCode, ProcedureID, UserID, UserCode, UserName, AccountID)
    VALUES (1001, 'B001', 20, 2, 'U002', 'User Two', 1);
INSERT INTO TP_PM_InProduction (BarCode, ProductionLineID, GoodsID, GoodsCode, AccountID, ProcedureID, GroutingDailyDetailID, ProductionDataID) VALUES
    ('B001', 1, 5, 'G5', 1, 20, 101, 1001), ('B002', 1, 5, 'G5', 1, 20, 102, 1002), ('B003', 1, 6, 'G6', 1, 22, 103, 1003);
INSERT INTO TP_MST_SystemSetting (AccountID, SettingCode, SettingValue) VALUES (1, 'S_PM_012', '3')");
        }

        private static ScrapProductEntity Scrap(string barcode, int procedureId)
        {
            return new ScrapProductEntity
            {
                BarCode = barcode, ProcedureID = procedureId, GoodsID = 5, GoodsCode = "G5", GoodsLevelID = 80, GoodsLevelTypeID = 8,
                ResponType = 3, ScrapDate = new DateTime(2026, 12, 1, 9, 30, 0), Rreason = "Crack", AuditStatus = 0, ScrapFine = 100
            };
        }

        private static List<ScrapResponsibleEntity> Staff(int userId, params int[] staffIds)
        {
            List<ScrapResponsibleEntity> list = new List<ScrapResponsibleEntity>();
            foreach (int staffId in staffIds)
            {
                // UserCode is 'U00' plus the user ID, so users 1 and 2 give U001 and U002,
                // matching the seeded users.
                list.Add(new ScrapResponsibleEntity { BarCode = "B001", StaffID = staffId, UserID = userId, UserCode = "U00" + userId, StaffStatus = 1 });
            }
            return list;
        }

        [Fact]
        public void ScrapIsEnteredChangedAuditedAndUndone()
        {
            ResponProcedureEntity step = new ResponProcedureEntity { BarCode = "B001", ProductionDataID = 1001, ProcedureID = 20, ProcedureCode = "P20", UserID = 2, UserCode = "U002", ValueFlag = 1 };
            List<ScrapResponsibleEntity> staff = Staff(2, 11, 12);
            // Adding fills step.ResponProcedureID, which the fine lookup below reads.
            Assert.Equal(1, PMModuleLogicDAL.AddScrapProduct(Scrap("B001", 20), step, staff, TestDb.User));
            Assert.Equal("0", Logic.ScrapProductChack("B001", TestDb.User));
            Assert.Equal(0, Logic.CheckScrapProduct("B001"));
            // A second add for the same barcode is refused with -7, the same code as for a barcode
            // at the wrong step.
            Assert.Equal(-7, PMModuleLogicDAL.AddScrapProduct(Scrap("B001", 20), step, Staff(2, 11), TestDb.User));

            DataRow row = Logic.GetScrapProduct(new ScrapProductEntity { ResponUserCode = "U002" }, TestDb.User).Tables[0].Rows[0];
            int id = Convert.ToInt32(row["SCRAPPRODUCTID"]);
            Assert.Equal(new object[] { "P20", 2 }, new object[] { row["RESPONPROCEDURECODE"], Logic.GetScrapResponsibleBySPId(id).Tables[0].Rows.Count });
            // The fine of 100 is split over the two responsible staff, 50 each.
            Assert.Equal(50m, Logic.GetScrapResponsibleByResponProcedureID(step.ResponProcedureID.Value).Tables[0].Rows[0]["SCRAPFINE"]);

            ScrapProductEntity change = Scrap("B001", 20);
            change.ScrapProductID = id;
            change.ScrapFine = 60;
            step.UserID = 1;
            // The change fines 60 over three staff under user 1, so each share becomes 20 and the
            // responsible procedure's user becomes 1.
            Assert.Equal(1, PMModuleLogicDAL.UpdateScrapProduct(change, step, Staff(1, 13, 14, 15), staff, TestDb.User));
            Assert.Equal(20m, Logic.GetScrapResponsibleBySPId(id).Tables[0].Rows[0]["SCRAPFINE"]);
            Assert.Equal(1m, Logic.GetResponProcedureBySPId(id).Tables[0].Rows[0]["USERID"]);

            // The time stamp read before the change is stale now.
            ScrapProductEntity audit = new ScrapProductEntity { ScrapProductID = id, BarCode = "B001", AuditStatus = 1, Auditor = 1, GoodsLevelID = 80, GoodsLevelTypeID = 8, OPTimeStamp = (DateTime)row["OPTIMESTAMP"] };
            // Audit compares OPTimeStamp with the stored value. The change above moved it, so -500
            // comes back and nothing is audited until the fresh value is read.
            Assert.Equal(-500, PMModuleLogicDAL.AuditScrapProduct(audit, TestDb.User));
            audit.OPTimeStamp = (DateTime)Logic.GetScrapProduct(new ScrapProductEntity { ScrapProductID = id }, TestDb.User).Tables[0].Rows[0]["OPTIMESTAMP"];
            audit.AuditlDate = DateTime.Now;
            // A successful audit leaves one substandard record for B001 and turns the check answer
            // from '0' to '2'.
            Assert.Equal(1, PMModuleLogicDAL.AuditScrapProduct(audit, TestDb.User));
            Assert.Equal(1, Logic.GetSubstandardInfo("B001").Tables[0].Rows.Count);
            Assert.Equal("2", Logic.ScrapProductChack("B001", TestDb.User));

            // Undo returns 3 and the check answer becomes '1'. The scan-in record still resolves
            // to user U002.
            Assert.Equal(3, PMModuleLogicDAL.AddCancelScrapProduction("B001", TestDb.User).Result);
            Assert.Equal("1", Logic.ScrapProductChack("B001", TestDb.User));
            Assert.Equal("U002", Logic.GetScrapProductUserCodeByProductionDataID(1001).Tables[0].Rows[0]["USERCODE"]);
        }

        [Fact]
        public void ScrapWithTwoDifferentResponsibleUsersIsEnteredAndChanged()
        {
            ResponProcedureEntity step = new ResponProcedureEntity { BarCode = "B001", ProductionDataID = 1001, ProcedureID = 20, ProcedureCode = "P20", UserID = 2, UserCode = "U002", ValueFlag = 1 };
            List<ScrapResponsibleEntity> staff = Staff(2, 11);
            staff.AddRange(Staff(1, 12));
            Assert.Equal(1, PMModuleLogicDAL.AddScrapProduct(Scrap("B001", 20), step, staff, TestDb.User));
            DataRow row = TestDb.Query("SELECT ScrapProductID, ResponsibleUserID FROM TP_PM_ScrapProduct").Rows[0];
            // With two responsible users, the scrap header takes the user of the first entry, 2
            // here, not the step's user. Reversing the order in the change below gives 1.
            Assert.Equal(2, Convert.ToInt32(row["ResponsibleUserID"]));

            ScrapProductEntity change = Scrap("B001", 20);
            change.ScrapProductID = Convert.ToInt32(row["ScrapProductID"]);
            List<ScrapResponsibleEntity> changed = Staff(1, 13);
            changed.AddRange(Staff(2, 14));
            Assert.Equal(1, PMModuleLogicDAL.UpdateScrapProduct(change, step, changed, staff, TestDb.User));
            Assert.Equal(1, Convert.ToInt32(TestDb.Query("SELECT ResponsibleUserID FROM TP_PM_ScrapProduct").Rows[0][0]));
        }

        [Fact]
        public void ScrapIsRefusedAwayFromItsStepOrOutOfProduction()
        {
            // B002 sits at procedure 20, not 21, and B009 is not in production, so both get -7
            // even without a step, and no scrap row is written.
            Assert.Equal(-7, PMModuleLogicDAL.AddScrapProduct(Scrap("B002", 21), null, Staff(2, 11), TestDb.User));
            Assert.Equal(-7, PMModuleLogicDAL.AddScrapProduct(Scrap("B009", 20), null, Staff(2, 11), TestDb.User));
            Assert.Equal(0, TestDb.Query("SELECT * FROM TP_PM_ScrapProduct").Rows.Count);
        }

        [Fact]
        public void CheckAnswersWhyAProductCannotBeScrapped()
        {
            // This user differs from TestDb.User in ID and purview. For it, B001 is answered with
            // '3:' and the name of the procedure B001 sits at.
            SUserInfo other = new SUserInfo { AccountID = 1, UserID = 2 };
            // An unknown barcode answers '2', the same value as an audited scrap gives in the
            // first test.
            Assert.Equal("2", Logic.ScrapProductChack("B009", TestDb.User));
            Assert.Equal("3:Fettling", Logic.ScrapProductChack("B001", other));
            // B003 at procedure 22 gets a '4:' answer. A suspension on B002's grouting detail 102
            // gives the suspended-product message with the same prefix.
            Assert.StartsWith("4:", Logic.ScrapProductChack("B003", TestDb.User));
            TestDb.Exec("INSERT INTO TP_PM_ProductSuspend (GroutingDailyDetailID) VALUES (102)");
            Assert.Equal("4:该产品被挂起", Logic.ScrapProductChack("B002", TestDb.User));
        }

        [Fact]
        public void UndoNeedsAnAuditedScrapNotRecycled()
        {
            // Scrap 1 is unaudited, scrap 2 is audited and recycled, and scrap 3 is audited with
            // level type 3 and not recycled.
            TestDb.Exec(@"INSERT INTO TP_PM_ScrapProduct (ScrapProductID, BarCode, AccountID, AuditStatus, AuditDate, GoodsLevelTypeID, RecyclingFlag)
                VALUES (1, 'B001', 1, 0, NULL, 8, '0'), (2, 'B002', 1, 1, sysdate(), 8, '1'), (3, 'B003', 1, 1, sysdate(), 3, '0')");
            // Undo needs an audited scrap, so the unaudited one gives -1 and the recycled one
            // gives -200 with its own message.
            Assert.Equal(-1, PMModuleLogicDAL.AddCancelScrapProduction("B001", TestDb.User).Result);
            ServiceResultEntity recycled = PMModuleLogicDAL.AddCancelScrapProduction("B002", TestDb.User);
            Assert.Equal(new object[] { -200, "此产品已经回收，不能撤销" }, new object[] { recycled.Result, recycled.Message });
            // The waste check accepts audited B003 with 1 and answers -100 for unaudited B001, and
            // the scrap check also gives -100 for recycled B002.
            Assert.Equal(new[] { 1, -100 }, new[] { Logic.CheckWasteScrapProduct("B003"), Logic.CheckWasteScrapProduct("B001") });
            Assert.Equal(-100, Logic.CheckScrapProduct("B002"));
        }
    }
}
