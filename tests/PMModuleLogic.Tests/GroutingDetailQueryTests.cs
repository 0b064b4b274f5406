/*
 * Checks the grouting-detail query GetFPM0101SData against four seeded detail rows spread over two
 * lines and two accounts. The query is called either with a comma list of daily IDs or with an
 * FPM0101_SE condition object. Each test compares the returned GroutingDailyDetailID values in row
 * order.
 */
using System;
using System.Data;
using System.Linq;
using Brisalin.LANLEVO.PRD.Service.PMModuleLogic;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Xunit;

namespace PMModuleLogic.Tests
{
    public class GroutingDetailQueryTests
    {
        public GroutingDetailQueryTests()
        {
            // xUnit creates a new instance for each test, so every test starts from this same
            // seed. Detail 3 is the only row in account 2 and the only one with GroutingFlag '0'.
            TestDb.Exec(@"TRUNCATE TP_PM_GroutingDailyDetail, TP_PM_GroutingDaily, TP_PM_GroutingProduct, TP_MST_User,
                TP_MST_UserPurview, TP_MST_GMouldType, TP_SYS_GMouldStatus;
INSERT INTO TP_MST_User (UserID, UserCode, UserName) VALUES (1, 'U001', 'User One');
INSERT INTO TP_MST_UserPurview (UserID, PurviewType, PurviewID) VALUES (1, '6', 10), (1, '6', 11);
INSERT INTO TP_MST_GMouldType (GMouldTypeID, GMouldTypeName) VALUES (1, 'Type A');
INSERT INTO TP_SYS_GMouldStatus (GMouldStatusID, GMouldStatusName) VALUES (1, 'Normal');
INSERT INTO TP_PM_GroutingDaily (GroutingDailyID, GMouldTypeID) VALUES (1, 1), (2, 1), (3, 1), (4, 1);
INSERT INTO TP_PM_GroutingDailyDetail (GroutingDailyDetailID, GroutingDailyID, GroutingLineID, GroutingLineCode,
    GroutingDate, GoodsCode, GroutingMouldCode, GMouldStatus, GroutingFlag, ScrapFlag, AccountID, CreateUserID) VALUES
    (1, 1, 10, 'L1', TO_DATE('2026-12-01', 'yyyy-mm-dd'), 'G1', 'M1', 1, '1', '0', 1, 1),
    (2, 2, 10, 'L1', TO_DATE('2026-12-02', 'yyyy-mm-dd'), 'G2', 'M2', 1, '1', '0', 1, 1),
    (3, 3, 11, 'L2', TO_DATE('2026-12-03', 'yyyy-mm-dd'), 'G1', 'M3', 1, '0', '0', 2, 1),
    (4, 4, 11, 'L2', TO_DATE('2026-12-04', 'yyyy-mm-dd'), 'G3', 'M4', 1, '1', '0', 1, 1);
INSERT INTO TP_PM_GroutingProduct (GroutingDailyDetailID, BarCode) VALUES (1, 'B0001')");
        }

        private static int[] Ids(DataSet ds)
        {
            // Row order is kept, so the assertions also check the order in which the query returns
            // rows.
            return ds.Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["GroutingDailyDetailID"])).ToArray();
        }

        [Fact]
        public void IdListKeepsOnlyListedDailiesOfTheAccount()
        {
            // 3 belongs to another account and 4 is not listed.
            DataSet ds = PMModuleLogicNew.GetFPM0101SData("1,3,2", TestDb.User);
            // The list "1,3,2" returns 1 then 2. Detail 3 is dropped because it belongs to another
            // account, and detail 4 is not in the list. Rows come back in ID order, not in list
            // order.
            Assert.Equal(new[] { 1, 2 }, Ids(ds));
            // Only detail 1 has a TP_PM_GroutingProduct row, so its barcode appears on the first
            // row.
            Assert.Equal("B0001", ds.Tables[0].Rows[0]["BarCode"]);
        }

        [Fact]
        public void ConditionsFilterByDateAndFlag()
        {
            FPM0101_SE se = new FPM0101_SE { GroutingDateBegin = new DateTime(2026, 12, 2), GroutingFlag = "1" };
            // The begin date is the second seeded day, which keeps details 2, 3 and 4. Detail 3
            // has GroutingFlag '0', so only 2 and 4 remain.
            Assert.Equal(new[] { 2, 4 }, Ids(PMModuleLogicNew.GetFPM0101SData(se, TestDb.User)));
        }
    }
}
