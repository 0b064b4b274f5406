/*
 * Checks the temperature-and-humidity record calls of PMModuleLogicDAL and PMModuleLogic against
 * the test database. xUnit makes a new instance for each test, so the constructor empties the
 * record, thermometer, user and purview tables and seeds two users, two thermometers and one
 * purview row before every test. Records are written through the DAL with Add, which also reads
 * back the new RecordID. They are read back through the Logic list and view queries, and Ids sorts
 * the IDs those queries return for comparison.
 */
using System;
using System.Data;
using System.Linq;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.Service.PMModuleLogic;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Xunit;
using Logic = Brisalin.LANLEVO.PRD.Service.PMModuleLogic.PMModuleLogic;

namespace PMModuleLogic.Tests
{
    public class CelsiusRecordTests
    {
        /// <summary>
        /// A second caller with UserID 2, like the seeded 'U002'. The records it adds must stay out
        /// of the default user's list but still show in the view.
        /// </summary>
        private static readonly SUserInfo Other = new SUserInfo { AccountID = 1, UserID = 2 };
        /// <summary>
        /// Read once when the class is first used; every record date below is an offset from this
        /// midnight.
        /// </summary>
        private static readonly DateTime Today = DateTime.Today;

        public CelsiusRecordTests()
        {
            TestDb.Exec(@"TRUNCATE TP_PM_CelsiusRecord, TP_MST_Thermometer, TP_MST_User, TP_MST_UserPurview;
INSERT INTO TP_MST_User (UserID, UserCode, UserName) VALUES (1, 'U001', 'Wang Li'), (2, 'U002', 'Zhao Min');
INSERT INTO TP_MST_Thermometer (ThermometerID, AccountID, ManagerName, ThermometerCode, ValueFlag) VALUES
    (1, 1, 'Li Qiang', 'T-KILN-01', '1'), (2, 1, 'Li Qiang', 'T-DRY-02', '1');
INSERT INTO TP_MST_UserPurview (UserID, PurviewType, PurviewID) VALUES (1, 9, 2)");
        }

        /// <summary>
        /// Sorted so that the assertions do not depend on the row order the queries return.
        /// </summary>
        private static int[] Ids(DataSet ds)
        {
            return ds.Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["RecordID"])).OrderBy(i => i).ToArray();
        }

        /// <summary>
        /// Reads back the largest RecordID as the new record's ID. This works because each test
        /// starts from an empty table, and it assumes that IDs grow with each insert.
        /// </summary>
        private static int Add(int thermometerID, DateTime date, SUserInfo user)
        {
            PMModuleLogicDAL.AddCelsiusRecord(new CelsiusRecordEntity { ThermometerID = thermometerID, RecordDate = date, Celsius = 24.5m, Humidity = 55m }, user);
            return Convert.ToInt32(TestDb.Query("SELECT max(RecordID) FROM TP_PM_CelsiusRecord").Rows[0][0]);
        }

        [Fact]
        public void RecordsAreAddedChangedListedAndDeleted()
        {
            int id = Add(1, Today.AddHours(8), TestDb.User);
            CelsiusRecordEntity change = new CelsiusRecordEntity { RecordID = id, RecordDate = Today.AddHours(9), Celsius = 25.1m, Humidity = 54m, Remarks = "door open" };
            Assert.Equal(1, PMModuleLogicDAL.UpdateCelsiusRecord(change, TestDb.User));
            int second = Add(2, Today.AddHours(9), TestDb.User);
            Assert.Equal(1, PMModuleLogicDAL.DeleteCelsiusRecord(second, TestDb.User));

            // With an empty filter only the first record is left. It carries the updated values
            // and, from the join, the code of thermometer 1.
            DataTable listed = Logic.GetCelsiusRecord(new CelsiusRecordEntity(), TestDb.User).Tables[0];
            Assert.Single(listed.Rows);
            Assert.Equal(25.1m, listed.Rows[0]["Celsius"]);
            Assert.Equal("door open", listed.Rows[0]["Remarks"]);
            Assert.Equal("T-KILN-01", listed.Rows[0]["ThermometerCode"]);
        }

        [Fact]
        public void TableForATimeInsertsAddedRowsAndUpdatesChangedOnes()
        {
            int id = Add(1, Today.AddHours(8), TestDb.User);
            DataTable table = Logic.GetCelsiusRecord(new CelsiusRecordEntity { RecordID = id }, TestDb.User).Tables[0];
            // Marks the loaded row Unchanged, so the edit below makes it Modified while the new
            // row is Added; EditCelsiusRecord then counts 2, one of each.
            table.AcceptChanges();
            table.Rows[0]["Celsius"] = 30m;
            DataRow added = table.NewRow();
            added["ThermometerID"] = 2;
            table.Rows.Add(added);

            Assert.Equal(2, PMModuleLogicDAL.EditCelsiusRecord(Today.AddHours(14), table, TestDb.User));
            DataTable atTime = Logic.GetCelsiusRecord(new CelsiusRecordEntity { InsertTime = Today.AddHours(14) }, TestDb.User).Tables[0];
            // Both rows are found by the 14:00 time passed to the edit. The added row had no
            // Celsius set and reads back as 0.
            Assert.Equal(new[] { 0m, 30m }, atTime.Rows.Cast<DataRow>().Select(r => (decimal)r["Celsius"]).OrderBy(c => c));
        }

        [Fact]
        public void ListIsScopedToTheCallersRecordsAndPurview()
        {
            int own = Add(1, Today, TestDb.User);
            int purview = Add(2, Today, TestDb.User);
            Add(1, Today, Other);
            Assert.Equal(new[] { own, purview }, Ids(Logic.GetCelsiusRecord(new CelsiusRecordEntity(), TestDb.User)));
            // PurviewType 9 narrows the list to thermometer 2, the ID named by the seeded purview
            // row (user 1, type 9, ID 2).
            Assert.Equal(new[] { purview }, Ids(Logic.GetCelsiusRecord(new CelsiusRecordEntity { PurviewType = 9 }, TestDb.User)));
        }

        [Fact]
        public void ViewShowsEveryRecorderOnlyWithinTheDays()
        {
            int recent = Add(1, Today.AddDays(-2), TestDb.User);
            int other = Add(2, Today, Other);
            int old = Add(1, Today.AddDays(-10), Other);
            // Days = 7 keeps the records from two days ago and from today, whoever added them, and
            // drops the one ten days old. With Days unset, all three come back.
            Assert.Equal(new[] { recent, other }, Ids(Logic.GetCelsiusRecordView(new CelsiusRecordEntity { Days = 7 }, TestDb.User)));
            Assert.Equal(new[] { recent, other, old }, Ids(Logic.GetCelsiusRecordView(new CelsiusRecordEntity(), TestDb.User)));
        }

        [Fact]
        public void UnknownRecordChangesNothing()
        {
            // An unknown ID gives a count of 0 from both calls rather than an error.
            Assert.Equal(0, PMModuleLogicDAL.UpdateCelsiusRecord(new CelsiusRecordEntity { RecordID = 999, RecordDate = Today, Celsius = 1m, Humidity = 1m }, TestDb.User));
            Assert.Equal(0, PMModuleLogicDAL.DeleteCelsiusRecord(999, TestDb.User));
        }
    }
}
