/*
 * Exercises the grouting daily report logic and its data-access layer against a test database. The
 * constructor wipes and reseeds that database before every test, because xUnit builds a new
 * instance for each test. The seed holds report 9001 on a fixed day with two detail rows that day
 * and a third the next day, one bound barcode B01, two users, and a line whose two moulds have
 * counts 5 and 7. The helpers build detail entities, read back the current OPTimeStamp, and save a
 * two-mould report; each test then checks return codes and table contents.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.Service.PMModuleLogic;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Xunit;
using Logic = Brisalin.LANLEVO.PRD.Service.PMModuleLogic.PMModuleLogic;

namespace PMModuleLogic.Tests
{
    public class GroutingDailyTests
    {
        /// <summary>
        /// Same day as seeded header 9001 and details 9001 and 9002; detail 9003 lies one day later
        /// on mould 101.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 12, 1);

        public GroutingDailyTests()
        {
            // TRUNCATE comes first so that IDs and counts start the same in every test; later
            // asserts depend on the mould counts 5 and 7 (sum 12) and on detail counts 5, 7 and 6.
            TestDb.Exec(@"TRUNCATE TP_PM_GroutingDaily, TP_PM_GroutingDailyDetail, TP_PM_GroutingProduct, TP_PM_UsedBarCode,
                TP_PM_GroutingProducer, TP_PC_ClassesSetting, TP_PC_ClassesDetail, TP_PC_GroutingLine, TP_PC_GroutingLineDetail,
                TP_PC_GMouldHistory, TP_MST_User, TP_MST_UserPurview, TP_HR_Staff, TP_MST_UserStaff, TP_MST_GMouldType,
                TP_SYS_GMouldStatus, TP_MST_Goods, TP_MST_GoodsType, TP_MST_Logo, TP_MST_Account, TP_MST_SystemSetting,
                TP_PM_InProduction, TP_PM_ProductionData;
INSERT INTO TP_MST_Account VALUES (1, 'W1');
INSERT INTO TP_MST_User (UserID, UserCode, UserName, AccountID) VALUES (1, 'U001', 'Clerk', 1), (2, 'G001', 'Caster', 1);
INSERT INTO TP_MST_UserPurview VALUES (1, 6, 10);
INSERT INTO TP_HR_Staff (StaffID, AccountID, Jobs, StaffCode, StaffStatus, ValueFlag) VALUES (1, 1, 3, 'S001', 1, '1');
INSERT INTO TP_MST_UserStaff VALUES (1, 3, 2);
INSERT INTO TP_MST_GMouldType VALUES (1, 'Basin mould');
INSERT INTO TP_SYS_GMouldStatus VALUES (1, 'Normal');
INSERT INTO TP_PC_GroutingLine VALUES (10, 1);
INSERT INTO TP_PC_GroutingLineDetail VALUES (101, 5, 'M-101'), (102, 7, 'M-102');
INSERT INTO TP_PC_GMouldHistory VALUES (TO_DATE('2026-11-01', 'yyyy-mm-dd'), TO_DATE('2026-11-30', 'yyyy-mm-dd'), 90, 101, 'M-099');
INSERT INTO TP_MST_GoodsType (GoodsTypeID, GoodsTypeCode) VALUES (1, '001001');
INSERT INTO TP_MST_Goods (GoodsID, GoodsCode, GoodsName, GoodsTypeID, MaterialCode) VALUES (1, 'G1', 'Basin', 1, 'MAT1');
INSERT INTO TP_MST_Logo (LogoID, LogoName, TagCode) VALUES (1, 'Brand', 'T');
INSERT INTO TP_PM_GroutingDaily (GroutingDailyID, GroutingLineID, GroutingLineCode, GroutingDate, UserID, GMouldTypeID,
    CanManyTimes, AccountID, ValueFlag) VALUES (9001, 10, 'L1', TO_DATE('2026-12-01', 'yyyy-mm-dd'), 2, 1, '0', 1, '1');
INSERT INTO TP_PM_GroutingDailyDetail (GroutingDailyDetailID, GroutingDailyID, GroutingLineID, GroutingLineCode,
    GroutingLineDetailID, GroutingDate, UserID, UserCode, GoodsID, GoodsCode, GroutingMouldCode, MouldCode, GMouldStatus,
    GroutingCount, GroutingFlag, AccountID, CreateTime, OPTimeStamp) VALUES
    (9001, 9001, 10, 'L1', 101, TO_DATE('2026-12-01', 'yyyy-mm-dd'), 2, 'G001', 1, 'G1', 'A01', 'M-101', 1, 5, '1', 1,
     TO_DATE('2026-12-01 08:00', 'yyyy-mm-dd hh24:mi'), TO_DATE('2026-12-01 08:00', 'yyyy-mm-dd hh24:mi')),
    (9002, 9001, 10, 'L1', 102, TO_DATE('2026-12-01', 'yyyy-mm-dd'), 2, 'G001', 1, 'G1', 'A02', 'M-102', 1, 7, '1', 1,
     TO_DATE('2026-12-01 08:00', 'yyyy-mm-dd hh24:mi'), TO_DATE('2026-12-01 08:00', 'yyyy-mm-dd hh24:mi')),
    (9003, 9001, 10, 'L1', 101, TO_DATE('2026-12-02', 'yyyy-mm-dd'), 2, 'G001', 1, 'G1', 'A01', 'M-101', 1, 6, '1', 1,
     TO_DATE('2026-12-02 08:00', 'yyyy-mm-dd hh24:mi'), TO_DATE('2026-12-02 08:00', 'yyyy-mm-dd hh24:mi'));
INSERT INTO TP_PM_GroutingProduct (GroutingDailyDetailID, BarCode, AccountID, GroutingLineCode, GroutingMouldCode,
    GroutingUserCode, GroutingDate) VALUES (9001, 'B01', 1, 'L1', 'A01', 'G001', TO_DATE('2026-12-01', 'yyyy-mm-dd'));
INSERT INTO TP_PM_UsedBarCode (BarCode, AccountID) VALUES ('B01', 1)");
        }

        private static GroutingDailyDetailEntity Detail(int lineDetailId, string mould, DateTime day)
        {
            return new GroutingDailyDetailEntity
            {
                GroutingLineID = 10, GroutingLineCode = "L1", GroutingLineDetailID = lineDetailId, GroutingDate = day,
                GroutingMouldCode = "A" + mould, MouldCode = "M-" + lineDetailId, GoodsID = 1, GoodsCode = "G1",
                GMouldStatus = 1, GroutingCount = 1, GroutingFlag = 1, UserID = 2, UserCode = "G001"
            };
        }

        /// <summary>The shift's detail set to "not cast", as saved from the report.</summary>
        private static GroutingDailyDetailEntity NotCast(int detailId, int lineDetailId, string mould)
        {
            GroutingDailyDetailEntity row = Detail(lineDetailId, mould, Day);
            row.GroutingDailyDetailID = detailId;
            row.GroutingFlag = 0;
            // The flag-change tests show that saving a row with this mark set moves mould counts.
            row.GroutingFlagIsChange = true;
            // Same creation time as the seeded rows.
            row.CreateTime = Day.AddHours(8);
            return row;
        }

        private static DateTime Stamp(int detailId)
        {
            // Reads the stamp the database holds right now, so a save carrying it counts as a
            // fresh read; an older or invented stamp makes the save skip that row.
            return (DateTime)Logic.GetGroutingDailyDetailByMainId(9001, TestDb.User).Tables[0].Select("GroutingDailyDetailID = " + detailId)[0]["OPTimeStamp"];
        }

        private static int AddReport(DateTime day, int userId, int groutingFlag = 1)
        {
            GroutingDailyEntity daily = new GroutingDailyEntity { GroutingLineID = 10, GroutingLineCode = "L1", GroutingDate = day, UserID = userId, GMouldTypeID = 1, CanManyTimes = 0, ValueFlag = 1 };
            List<GroutingDailyDetailEntity> details = new List<GroutingDailyDetailEntity> { Detail(101, "01", day), Detail(102, "02", day) };
            // A flag of 0 marks both moulds as not cast.
            details.ForEach(d => d.GroutingFlag = groutingFlag);
            // The tests expect 1 when the report is stored, 0 when nothing is kept, and -1 or
            // -50001 for the refusals below.
            return PMModuleLogicDAL.AddGroutingDaily(new List<GroutingDailyEntity> { daily }, details, TestDb.User);
        }

        [Fact]
        public void ReportSavedThenBarcodesBoundFoundAndChanged()
        {
            // Tomorrow, so the report is not back-dated like Day and a shift can be created for
            // it.
            DateTime day = DateTime.Today.AddDays(1);
            Assert.Equal(1, AddReport(day, 2));
            // The left-barcode query lists details that have no barcode yet; it returns both new
            // moulds in A01, A02 order.
            DataTable left = Logic.GetGDailyDetailLeftBarCode("10", day, day, TestDb.User).Tables[0];
            Assert.Equal(new[] { "A01", "A02" }, left.Rows.Cast<DataRow>().Select(r => (string)r["GroutingMouldCode"]));

            // Binds "N" plus the mould code to each detail, so A01 becomes NA01 and A02 becomes
            // NA02.
            List<GroutingDailyDetailEntity> bind = left.Rows.Cast<DataRow>().Select(r => new GroutingDailyDetailEntity
            {
                GroutingDailyID = Convert.ToInt32(r["GroutingDailyID"]), GroutingDailyDetailID = Convert.ToInt32(r["GroutingDailyDetailID"]),
                GoodsID = 1, GroutingDate = day, BarCodeStrList = "N" + r["GroutingMouldCode"]
            }).ToList();
            Assert.Equal(2, PMModuleLogicDAL.AddBarCode(bind, "", TestDb.User));
            Assert.Equal("NA02", Logic.GetGroutingProductByDetailId(bind[1].GroutingDailyDetailID.Value, TestDb.User));
            // Spaces and quotes around codes are stripped, and the result lists only codes already
            // in use: NEW is dropped, giving "NA01,NA02".
            Assert.Equal("NA01,NA02", PMModuleLogicDAL.BarCodesIsRepeat("NA01, 'NA02',NEW"));

            Assert.Equal(1, PMModuleLogicDAL.UpdateBarCode("NA01", "NX1", TestDb.User));
            // The lookup trims the surrounding spaces; OutOnlyCode joins material code MAT1 with
            // account code W1.
            DataTable info = Logic.GetGroutingInfoBybarcode(" NX1 ", TestDb.User).Tables[0];
            Assert.Equal("MAT1W1", info.Rows[0]["OutOnlyCode"]);
            Assert.Equal(101m, Logic.GetBarCodeInGroutingDailyDetail("NX1").Tables[0].Rows[0]["GroutingLineDetailID"]);
            // The old code NA01 still answers 1 after the rename.
            Assert.Equal(1, PMModuleLogicDAL.BarCodeIsRepeat("NA01"));

            // a second report that day books its producers under the shift the first one created
            Assert.Equal(1, AddReport(day, 2));
            // The join counts only producer rows whose shift row exists.
            Assert.Equal(2L, TestDb.Query("SELECT count(*) FROM TP_PM_GroutingProducer JOIN TP_PC_ClassesSetting USING (ClassesSettingID)").Rows[0][0]);
        }

        [Fact]
        public void ReportRefusedWithoutShiftOrStaff()
        {
            // back-dated with no shift that day; a user with no staff
            Assert.Equal(-50001, AddReport(Day, 2));
            // User 1 has no staff record, so the report is refused with -1.
            Assert.Equal(-1, AddReport(DateTime.Today.AddDays(1), 1));
            // Only the seeded header remains, so neither refused save stored a header.
            Assert.Equal(1L, TestDb.Query("SELECT count(*) FROM TP_PM_GroutingDaily").Rows[0][0]);
        }

        [Fact]
        public void ReportNotKeptAnswersZeroAndStoresNothing()
        {
            // no mould cast; then a back-dated shift whose user has no staff to book as producer
            TestDb.Exec(@"INSERT INTO TP_MST_User (UserID, UserCode, UserName, AccountID) VALUES (4, 'G004', 'Caster', 1);
INSERT INTO TP_PC_ClassesSetting (ClassesSettingID, AccountDate, AccountID, UserID, UserCode) VALUES (9001, TO_DATE('2026-12-01', 'yyyy-mm-dd'), 1, 4, 'G004')");
            // With both moulds not cast, the save answers 0.
            Assert.Equal(0, AddReport(DateTime.Today.AddDays(1), 2, 0));
            // Back-dated to Day, where the seeded shift belongs to user 4, who has no staff.
            Assert.Equal(0, AddReport(Day, 4));
            DataTable t = TestDb.Query(@"SELECT (SELECT count(*) FROM TP_PM_GroutingDaily), (SELECT count(*) FROM TP_PM_GroutingDailyDetail),
                (SELECT count(*) FROM TP_PC_ClassesSetting), (SELECT sum(GroutingCount) FROM TP_PC_GroutingLineDetail)");
            // Everything is unchanged: 1 header, 3 details, only the seeded shift, and mould
            // counts 5 + 7 = 12.
            Assert.Equal(new object[] { 1L, 3L, 1L, 12m }, t.Rows[0].ItemArray);
        }

        [Fact]
        public void FlagChangeMovesMouldAndLaterCountsUnlessRowChanged()
        {
            GroutingDailyDetailEntity row = NotCast(9001, 101, "01");
            // 09:00 differs from the seeded 08:00 stamp, so this row is stale.
            row.OPTimeStamp = Day.AddHours(9);
            GroutingDailyDetailEntity other = NotCast(9002, 102, "02");
            other.OPTimeStamp = Stamp(9002);
            // only the row read fresh is saved; the stale one moves no count
            Assert.Equal(1, PMModuleLogicDAL.UpdateGroutingDaily(new List<GroutingDailyDetailEntity> { row, other }, TestDb.User));
            // After a fresh read, the same change goes through.
            row.OPTimeStamp = Stamp(9001);
            Assert.Equal(1, PMModuleLogicDAL.UpdateGroutingDaily(new List<GroutingDailyDetailEntity> { row }, TestDb.User));
            DataTable t = TestDb.Query(@"SELECT (SELECT GroutingCount FROM TP_PC_GroutingLineDetail WHERE GroutingLineDetailID = 101) AS Mould,
                GroutingCount, GroutingFlag FROM TP_PM_GroutingDailyDetail WHERE GroutingDailyDetailID IN (9001, 9003) ORDER BY GroutingDailyDetailID");
            // Mould 101 drops from 5 to 4, detail 9001 stores count 1 with flag "0", and the later
            // detail 9003 on that mould drops from 6 to 5.
            Assert.Equal(new object[] { 4m, 1m, "0" }, t.Rows[0].ItemArray);
            Assert.Equal(5m, t.Rows[1]["GroutingCount"]);
        }

        [Fact]
        public void SameSaveSentAgainIsRefused()
        {
            GroutingDailyDetailEntity row = NotCast(9002, 102, "02");
            row.OPTimeStamp = Stamp(9002);
            List<GroutingDailyDetailEntity> save = new List<GroutingDailyDetailEntity> { row };
            Assert.Equal(1, PMModuleLogicDAL.UpdateGroutingDaily(save, TestDb.User));
            // The resent list still carries the old stamp, which the first save replaced, so it
            // answers 0 and mould 102 moves only once, from 7 to 6.
            Assert.Equal(0, PMModuleLogicDAL.UpdateGroutingDaily(save, TestDb.User));
            Assert.Equal(6m, TestDb.Query("SELECT GroutingCount FROM TP_PC_GroutingLineDetail WHERE GroutingLineDetailID = 102").Rows[0][0]);
            // a fresh read goes through once, also within the same second
            row.OPTimeStamp = Stamp(9002);
            Assert.Equal(1, PMModuleLogicDAL.UpdateGroutingDaily(save, TestDb.User));
            Assert.Equal(0, PMModuleLogicDAL.UpdateGroutingDaily(save, TestDb.User));
        }

        [Fact]
        public void BarcodeRepeatAndChangeAnswers()
        {
            // B02 was never used, so it answers 0 and the list form answers an empty string.
            Assert.Equal(0, PMModuleLogicDAL.BarCodeIsRepeat("B02"));
            Assert.Equal("", PMModuleLogicDAL.BarCodesIsRepeat("B02,B03"));
            // Renaming to B01, which is already used, answers -1; renaming the unknown B02 answers
            // 0 and leaves B03 unused.
            Assert.Equal(-1, PMModuleLogicDAL.UpdateBarCode("B02", "B01", TestDb.User));
            Assert.Equal(0, PMModuleLogicDAL.UpdateBarCode("B02", "B03", TestDb.User));
            Assert.Equal(0, PMModuleLogicDAL.BarCodeIsRepeat("B03"));
        }

        [Fact]
        public void DatesSentAsTextMatchTheDay()
        {
            Assert.Equal(1, Logic.GetCanManyTimes(10, Day));
            Assert.Equal(0, Logic.GetCanManyTimes(10, Day.AddDays(1)));
            // 18:00 still counts as Day, so the answer is 5 from detail 9001, not 6 from detail
            // 9003 the next day.
            Assert.Equal(5, PMModuleLogicDAL.GetMaxGroutingCountByMouldCode("M-101", Day.AddHours(18)));
            // Ten days earlier falls inside the history range for detail 101; Day is past its end,
            // so that call gives null.
            Assert.Equal("M-099", PMModuleLogicDAL.GetMouldCodeFromHistoryByTime(101, Day.AddDays(-10)));
            Assert.Null(PMModuleLogicDAL.GetMouldCodeFromHistoryByTime(101, Day));
        }

        [Fact]
        public void QueriesFilterByPurviewLineAndUser()
        {
            SUserInfo caster = new SUserInfo { AccountID = 1, UserID = 2 };
            Assert.Single(Logic.GetGroutingDaily(new GroutingDailyEntity { GroutingMouldCode = "A02", Purview = 6 }, TestDb.User).Tables[0].Rows);
            // With the same purview, user 2 sees no headers.
            Assert.Empty(Logic.GetGroutingDaily(new GroutingDailyEntity { Purview = 6 }, caster).Tables[0].Rows);
            // All three details of 9001 come back, including the one dated the next day.
            Assert.Equal(3, Logic.GetGroutingDailyDetailByMainId(9001, TestDb.User).Tables[0].Rows.Count);
            Assert.Single(Logic.GetBarCode(new GetBarCodeEntity { GroutingLineCode = "L1", GroutingDateE = Day }, TestDb.User).Tables[0].Rows);
            // An unknown user code filters out every row.
            Assert.Empty(Logic.GetBarCode(new GetBarCodeEntity { GroutingUserCode = "X" }, TestDb.User).Tables[0].Rows);
            // Type code 001 still matches goods type 001001, and user 5 has no rows.
            DataRow count = Logic.GetGroutingCountByUser(new GroutingCountByUserEntity { UserIds = "2,5", GoodsTypeCode = "001" }, TestDb.User).Tables[0].Rows[0];
            // 3 equals the number of user 2's detail rows, not the sum 18 of their counts; 1 is
            // the single barcode B01.
            Assert.Equal(new object[] { 3L, 1L }, new[] { count["GroutingQuantity"], count["BarCodeQuantity"] });
        }
    }
}
