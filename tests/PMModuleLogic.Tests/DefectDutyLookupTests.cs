/*
 * Checks the defect lookups of PMModuleLogic. These cover the duty steps, users, jobs and staff
 * behind a barcode, the defect and position codes valid for a step, product or account, and the
 * staff of a job. The constructor empties and seeds every table these lookups read, so each test
 * starts from the same rows. Column pulls one column out of a result and Answer flattens a
 * returned object, and the tests compare these with values traced from the seed data.
 */
using System;
using System.Data;
using System.Linq;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Xunit;
using Logic = Brisalin.LANLEVO.PRD.Service.PMModuleLogic.PMModuleLogic;

namespace PMModuleLogic.Tests
{
    public class DefectDutyLookupTests
    {
        public DefectDutyLookupTests()
        {
            // Several INSERTs give no column list, so their values follow the tables' own column
            // order.
            TestDb.Exec(@"TRUNCATE TP_MST_Defect, TP_PC_ProcedureDefect, TP_MST_DefectPosition, TP_MST_GoodsDefectPosition, TP_MST_Jobs,
                TP_PC_DefectProcedureJobs, TP_PC_ClassesDetail, TP_HR_Staff, TP_MST_UserStaff, TP_PM_Defect, TP_PM_DefectResponsible,
                TP_MST_DefectFine, TP_PM_ProductionDataIn, TP_PM_ProductionData;
INSERT INTO TP_MST_Defect VALUES (1, 'A1', 'Crack', '1'), (2, 'A2', 'Warp', '1'), (3, 'B1', 'Glaze gap', '1'), (4, 'X9', 'Old', '0');
INSERT INTO TP_PC_ProcedureDefect VALUES (1, 30), (2, 30), (4, 30), (3, 31);
INSERT INTO TP_MST_DefectPosition VALUES (1, 1, 'P01', 'Base', '1'), (2, 1, 'P02', 'Tank', '1'), (3, 1, 'P03', 'Lid', '1'), (4, 2, 'P04', 'Rim', '1');
INSERT INTO TP_MST_GoodsDefectPosition VALUES (1, 5), (2, 5), (3, 6);
INSERT INTO TP_MST_Jobs VALUES (4, 'J04', 'Fettler'), (6, 'J06', 'Glazer');
INSERT INTO TP_PC_DefectProcedureJobs VALUES (1, 4, 20), (1, 6, 21);
INSERT INTO TP_HR_Staff (StaffID, Jobs, StaffCode, StaffName, StaffStatus) VALUES (11, 4, 'S011', 'Zhao', 1), (12, 4, 'S012', 'Qian', 2), (14, 4, 'S014', 'Li', 3);
INSERT INTO TP_MST_UserStaff VALUES (11, 4, 2), (12, 4, 2), (14, 4, 2);
INSERT INTO TP_PC_ClassesDetail (ClassesSettingID, UserID, UJobsID, SJobsID, StaffID) VALUES (501, 2, 4, 4, 11), (501, 2, 4, 4, 12), (502, 2, 4, 4, 14);
INSERT INTO TP_PM_ProductionDataIn (ProductionDataID, BarCode, ProcedureID, ProcedureCode, ClassesSettingID, UserID, UserCode, AccountID) VALUES
    (1001, 'B001', 20, 'P20', 502, 2, 'U002', 1), (1004, 'B001', 20, 'P20', 501, 2, 'U002', 1),
    (1005, 'B001', 21, 'P21', 502, 3, 'U003', 1), (1006, 'B001', 30, 'P30', NULL, 1, 'U001', 1);
INSERT INTO TP_MST_DefectFine VALUES (1, 'F10');
INSERT INTO TP_PM_Defect (ProductionDefectID, ProductionDataID, DefectCode, DefectName, DefectPositionCode, DefectPositionName, DefectJobs, DefectFine)
    VALUES (1, 1006, 'A1', 'Crack', 'P01', 'Base', 4, 1);
INSERT INTO TP_PM_DefectResponsible (ProductionDefectID, StaffID) VALUES (1, 12), (1, 11)");
        }

        /// <summary>
        /// Keeps the row order as returned; callers sort where the query fixes no order.
        /// </summary>
        private static object[] Column(DataSet ds, string name)
        {
            return ds.Tables[0].Rows.Cast<DataRow>().Select(r => r[name]).ToArray();
        }

        /// <summary>
        /// Joins every public property value with '|'. A null or empty message therefore leaves the
        /// answer starting with a bar, as in '|2|Warp'.
        /// </summary>
        private static string Answer(object result)
        {
            return string.Join("|", result.GetType().GetProperties().Select(p => p.GetValue(result)));
        }

        [Fact]
        public void DutyStaffOfADefectIsFoundFromTheBarcode()
        {
            // Per duty step only the latest record of the barcode counts.
            DataSet duty = Logic.GetDutyProcedureByBarCode("B001", 1, 1);
            // Records 1001 and 1004 both belong to step 20, so only 1004 stays; 1005 is the one
            // record of step 21. The IDs read back as decimal.
            Assert.Equal(new object[] { 1004m, 1005m }, Column(duty, "PRODUCTIONDATAID"));
            Assert.Equal(2, duty.Tables["TP_PC_DefectProcedureJobs"].Rows.Count);
            // Looked up by step, both records of step 20 are returned.
            Assert.Equal(new object[] { 1001m, 1004m }, Column(Logic.GetDutyProcedureCodeByBarCode("B001", 20), "PRODUCTIONDATAID").OrderBy(x => x).ToArray());
            Assert.Equal(new object[] { "U002" }, Column(Logic.GetDutyProcedureCodeByProductionDataID(1004), "USERCODE"));
            // Record 1004 was made by user 2 ('U002'), whose job is 4 (Fettler). Its shift 501
            // holds staff 11 and 12, while staff 14 is on shift 502 and is left out below.
            Assert.Equal(new object[] { "Fettler" }, Column(Logic.GetDutyJobsCodeByUser(2, 1004), "JOBSNAME"));
            // The staff of the record's shift only.
            Assert.Equal(new object[] { "S011", "S012" }, Column(Logic.GetDutyStaffByUserIDAndJobs(1004, 2, 4), "STAFFCODE").OrderBy(x => x).ToArray());
            // Record 1006 carries defect A1 with job 4 and fine 1. Names come back as code->name,
            // the fine as its code F10 and the responsible staff as comma-joined names. Zhao (11)
            // comes before Qian (12) even though 12 was inserted first.
            DataRow defect = Logic.GetProductionDefectByProductionDataID(1006).Tables[0].Rows[0];
            Assert.Equal(new object[] { "A1->Crack", "P01->Base", "Fettler", "F10", "Zhao,Qian" },
                new[] { defect["DEFECTNAME"], defect["DEFECTPOSITIONNAME"], defect["JOBSNAME"], defect["DEFECTFINE"], defect["DEFECTSTAFFNAMES"] });
        }

        [Fact]
        public void DefectCodeIsFoundOnlyWhenActiveAndSetForTheStep()
        {
            // Defect X9 is also set for step 30, but it is inactive ('0'), so only A1 and A2 are
            // listed.
            Assert.Equal(new object[] { "A1", "A2" }, Column(Logic.GetDefectByProcedure(30), "DEFECTCODE").OrderBy(x => x).ToArray());
            Assert.Equal("|2|Warp", Answer(Logic.GetDefectByProcedureIDAndDefectCode(30, "A2")));
            // B1 is active but set for step 31, so the not-set-for-this-step message comes back
            // with ID 0.
            Assert.Equal("当前工序没有配置该缺陷|0|", Answer(Logic.GetDefectByProcedureIDAndDefectCode(30, "B1")));
            // X9 exists only as inactive and gets the does-not-exist message.
            Assert.Equal("缺陷在系统中不存在|0|", Answer(Logic.GetDefectByProcedureIDAndDefectCode(30, "X9")));
        }

        [Fact]
        public void PositionCodeIsFoundForTheProductOrTheAccount()
        {
            SUserInfo user = TestDb.User;
            Assert.Equal(new object[] { "P01", "P02" }, Column(Logic.GetDefectLocaionByGoodsID(5), "DEFECTPOSITIONCODE").OrderBy(x => x).ToArray());
            // P04 is the one position seeded with 2 instead of 1 in its second column, so three
            // rows remain.
            Assert.Equal(3, Logic.GetDefectLocaion(user).Tables[0].Rows.Count);
            Assert.Equal("|2|Tank", Answer(Logic.GetDefectPositionByGoodsIDAndPositionCode(5, "P02")));
            // P03 exists but is tied to product 6, not 5.
            Assert.Equal("当前产品没有配置该缺陷位置|0|", Answer(Logic.GetDefectPositionByGoodsIDAndPositionCode(5, "P03")));
            Assert.Equal("|3|Lid", Answer(Logic.GetDefectPosition("P03", user)));
            // Without a product P03 is found, while P04 is reported missing for the same reason it
            // is left out of the list above.
            Assert.Equal("缺陷位置在系统中不存在|0|", Answer(Logic.GetDefectPosition("P04", user)));
        }

        [Fact]
        public void StaffOfAJobKeepsOnlyStaffInService()
        {
            // Staff 14, with status 3, is dropped, while statuses 1 and 2 stay. This result is not
            // sorted here, so the assertion relies on the query's own order.
            Assert.Equal(new object[] { "S011", "S012" }, Column(Logic.GetDutyStaffByUserID(4, TestDb.User), "STAFFCODE"));
            // This lookup and the missed-staff one keep all three staff of job 4, status 3
            // included.
            Assert.Equal(3, Logic.GetDutyStaffByUserJobsID(4, TestDb.User, 2).Tables[0].Rows.Count);
            Assert.Equal(3, Logic.GetMissedStaffByUserID(2, TestDb.User).Tables[0].Rows.Count);
        }
    }
}
