/*
 * Tests how staff RAP records are created, edited, approved, invalidated and reported, with status
 * codes checked for each outcome. The constructor seeds two staff and two records for staff 12:
 * record 500 is settled (SettlementFlag '1', amount 200) and record 501 is unsettled (flag '0',
 * amount -30). Rap builds a new record, Read fetches one row through the report query, and Loaded
 * turns that row into an edit entity carrying the row's current OPTimeStamp. Saves and approvals
 * compare that stamp with the stored one, so a stale copy is refused.
 */
using System;
using System.Data;
using System.Linq;
using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using Brisalin.LANLEVO.PRD.Service.PMModuleLogic;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Xunit;
using Logic = Brisalin.LANLEVO.PRD.Service.PMModuleLogic.PMModuleLogic;

namespace PMModuleLogic.Tests
{
    public class StaffProgressRAPTests
    {
        public StaffProgressRAPTests()
        {
            TestDb.Exec(@"TRUNCATE TP_PM_ProgressRAP, TP_HR_Staff, TP_MST_User, TP_MST_SystemSetting;
INSERT INTO TP_MST_User (UserID, UserCode, UserName) VALUES (1, 'U001', 'Admin Zhou');
INSERT INTO TP_HR_Staff (StaffID, AccountID, StaffCode, StaffName, StaffStatus, ValueFlag) VALUES
    (11, 1, 'S011', 'Chen Gang', 1, '1'), (12, 1, 'S012', 'Liu Fang', 1, '1');
INSERT INTO TP_PM_ProgressRAP (RAPID, AccountID, StaffID, RAPType, RAPDate, RAPAmount, AuditStatus, SettlementFlag) VALUES
    (500, 1, 12, 1, TO_DATE('2026-11-30', 'yyyy-mm-dd'), 200, 0, '1'),
    (501, 1, 12, 2, TO_DATE('2026-11-20', 'yyyy-mm-dd'), -30, 0, '0')");
        }

        private static PMProgressRAPEntity Rap(int staffID, decimal amount)
        {
            return new PMProgressRAPEntity { StaffID = staffID, RAPType = 1, Reason = "Extra throwing shift", RAPDate = DateTime.Today, RAPAmount = amount };
        }

        private static DataRow Read(int rapID)
        {
            return Logic.SearcStaffAdminRAPInfo(new SearchProgressRAPEntity { IDList = new[] { rapID } }, TestDb.User).Tables[0].Rows[0];
        }

        private static PMProgressRAPEntity Loaded(int rapID, decimal amount)
        {
            DataRow row = Read(rapID);
            PMProgressRAPEntity e = Rap(Convert.ToInt32(row["StaffID"]), amount);
            e.RAPID = rapID;
            // Copying the stored stamp is what lets the following save or approval pass the
            // concurrency check.
            e.OPTimeStamp = (DateTime)row["OPTimeStamp"];
            return e;
        }

        [Fact]
        public void RecordIsAddedChangedApprovedAndReported()
        {
            PMResultEntity added = PMModuleLogicDAL.SaveStaffProgressRAPInfo(Rap(11, 150.5m), TestDb.User, FormMode.Create);
            Assert.Equal(1, added.OperateStatus);
            // Edit mode; the amount changes from 150.5 to 180.
            Assert.Equal(1, PMModuleLogicDAL.SaveStaffProgressRAPInfo(Loaded(added.OperateKey, 180m), TestDb.User, (FormMode)1).OperateStatus);
            // The approval passes amount 0, yet the report still shows 180, so approving does not
            // write RAPAmount.
            Assert.Equal(1, PMModuleLogicDAL.SaveStaffProgressRAPApprovalInfo(Loaded(added.OperateKey, 0m), true, TestDb.User).OperateStatus);

            DataTable report = Logic.SearcStaffAdminRAPInfo(new SearchProgressRAPEntity { AuditStatus = 1 }, TestDb.User).Tables[0];
            Assert.Single(report.Rows);
            Assert.Equal(180m, report.Rows[0]["RAPAmount"]);
            Assert.Equal("Chen Gang", report.Rows[0]["StaffName"]);
            // The auditor name comes from the approving user, which is user 1 in TestDb.User.
            Assert.Equal("Admin Zhou", report.Rows[0]["AuditorName"]);
        }

        [Fact]
        public void AuditedOrChangedRecordIsNotSavedAgain()
        {
            // This copy is taken before the edit on the next line, so its stamp goes stale.
            PMProgressRAPEntity read = Loaded(501, 10m);
            Assert.Equal(1, PMModuleLogicDAL.SaveStaffProgressRAPInfo(Loaded(501, 20m), TestDb.User, (FormMode)1).OperateStatus);
            // An approval with a stale stamp returns -2.
            Assert.Equal(-2, PMModuleLogicDAL.SaveStaffProgressRAPApprovalInfo(read, true, TestDb.User).OperateStatus);
            Assert.Equal((int)OperateStatus.DataHasBeenDeleted, PMModuleLogicDAL.SaveStaffProgressRAPInfo(read, TestDb.User, (FormMode)1).OperateStatus);

            Assert.Equal(1, PMModuleLogicDAL.SaveStaffProgressRAPApprovalInfo(Loaded(501, 0m), false, TestDb.User).OperateStatus);
            // Rejecting with false sets AuditStatus to 2.
            Assert.Equal(2m, Read(501)["AuditStatus"]);
            // An already audited record can't be approved again (-1), and it can't be edited
            // either (DataOverdue).
            Assert.Equal(-1, PMModuleLogicDAL.SaveStaffProgressRAPApprovalInfo(Loaded(501, 0m), true, TestDb.User).OperateStatus);
            Assert.Equal((int)OperateStatus.DataOverdue, PMModuleLogicDAL.SaveStaffProgressRAPInfo(Loaded(501, 30m), TestDb.User, (FormMode)1).OperateStatus);
        }

        [Fact]
        public void SettlingInvalidatesAnUnsettledRecordOnce()
        {
            Assert.Equal(1, PMModuleLogicDAL.SetStaffProgressRAPValueFlag(501, TestDb.User).OperateStatus);
            Assert.Equal("0", Read(501)["ValueFlag"]);
            // A second call on the same record returns -2, and a record that is already settled
            // (500) returns -3.
            Assert.Equal(-2, PMModuleLogicDAL.SetStaffProgressRAPValueFlag(501, TestDb.User).OperateStatus);
            Assert.Equal(-3, PMModuleLogicDAL.SetStaffProgressRAPValueFlag(500, TestDb.User).OperateStatus);
        }

        [Fact]
        public void ReportFiltersByConditions()
        {
            // Only record 500 passes all four filters: StartRAPAmount 0 excludes the -30 amount of
            // 501, SettlementFlag "1" excludes 501 as well, and 500's date of 30 November 2026
            // falls on EndRAPDate, so the end date is inclusive.
            SearchProgressRAPEntity se = new SearchProgressRAPEntity { StaffID = 12, StartRAPAmount = 0m, EndRAPDate = new DateTime(2026, 11, 30), SettlementFlag = "1" };
            Assert.Equal(new[] { 500 }, Logic.SearcStaffAdminRAPInfo(se, TestDb.User).Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["RAPID"])));
        }

        [Fact]
        public void MissingRecordIsRefused()
        {
            Assert.Equal((int)OperateStatus.NonObject, PMModuleLogicDAL.SaveStaffProgressRAPInfo(null, TestDb.User, FormMode.Create).OperateStatus);
            // A null approval returns status 0, while a null save returns NonObject.
            Assert.Equal(0, PMModuleLogicDAL.SaveStaffProgressRAPApprovalInfo(null, true, TestDb.User).OperateStatus);
        }
    }
}
