/*
 * Checks the production-record queries of the PM module logic against tables that are reset and
 * re-seeded before each test. The covered queries read one record with its defects, responsible
 * staff and images, search with filters, count per procedure and goods, and delete logically. Ids
 * turns a result table into its integer IDs, keeping row order. Record 5 belongs to a second
 * account and record 6 is flagged invalid. These two rows show which filters each query applies.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Brisalin.LANLEVO.PRD.Service.CommonModuleLogic;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Xunit;
using Logic = Brisalin.LANLEVO.PRD.Service.PMModuleLogic.PMModuleLogic;

namespace PMModuleLogic.Tests
{
    public class ProductionDataQueryTests
    {
        public ProductionDataQueryTests()
        {
            // xUnit creates a new instance for every test, so this reset runs before each one and
            // no test sees another's inserts. Goods 100 has type code '001001', which lies under
            // '001', and the search test relies on that.
            TestDb.Exec(@"TRUNCATE TP_PM_ProductionData, TP_PM_ProductionDataIn, TP_PM_Defect, TP_PM_DefectResponsible, TP_PM_DefectImage,
                TP_PM_DefectMissedResponsible, TP_HR_Staff, TP_MST_Goods, TP_MST_GoodsType, TP_MST_Logo, TP_MST_DataDictionary;
INSERT INTO TP_MST_GoodsType (GoodsTypeID, GoodsTypeCode) VALUES (1, '001'), (2, '001001'), (3, '002');
INSERT INTO TP_MST_Goods (GoodsID, GoodsTypeID) VALUES (100, 2), (101, 1), (102, 3);
INSERT INTO TP_HR_Staff (StaffID, StaffCode, StaffName) VALUES (11, 'S11', 'Staff A'), (12, 'S12', 'Staff B');
INSERT INTO TP_PM_ProductionData (ProductionDataID, BarCode, ProcedureID, ModelType, IsReworked, GoodsID, GoodsCode, UserCode,
    OrganizationID, AccountID, ValueFlag, CreateTime) VALUES
    (1, 'B001', 10, 6, '0', 100, 'G100', 'U001', 5, 1, '1', TO_DATE('2026-03-01 08:00', 'yyyy-mm-dd hh24:mi')),
    (2, 'B001', 20, 6, '0', 100, 'G100', 'U001', 5, 1, '1', TO_DATE('2026-03-02 09:00', 'yyyy-mm-dd hh24:mi')),
    (3, 'B002', 20, 6, '1', 101, 'G101', 'U002', 5, 1, '1', TO_DATE('2026-03-02 10:00', 'yyyy-mm-dd hh24:mi')),
    (4, 'B003', 20, 3, '0', 102, 'G102', 'U002', 6, 1, '1', TO_DATE('2026-03-03 10:00', 'yyyy-mm-dd hh24:mi')),
    (5, 'B004', 20, 6, '0', 100, 'G100', 'U001', 5, 2, '1', TO_DATE('2026-03-02 11:00', 'yyyy-mm-dd hh24:mi')),
    (6, 'B005', 20, 6, '0', 100, 'G100', 'U001', 5, 1, '0', TO_DATE('2026-03-02 12:00', 'yyyy-mm-dd hh24:mi'));
INSERT INTO TP_PM_ProductionDataIn (ProductionDataID, BarCode, ProcedureID, ValueFlag, TriggerFlag) VALUES
    (2, 'B001', 20, '1', '1'), (7, 'B001', 20, '1', '1'), (8, 'B001', 20, '0', '1');
INSERT INTO TP_PM_Defect (ProductionDefectID, ProductionDataID, DefectName, MissedUserID) VALUES (21, 2, 'Crack', null), (22, 2, 'Bubble', 1);
INSERT INTO TP_PM_DefectResponsible (ProductionDefectID, StaffID) VALUES (21, 11), (22, 12);
INSERT INTO TP_PM_DefectMissedResponsible (ProductionDefectID, StaffID) VALUES (22, 11)");
        }

        /// <summary>
        /// Reads the named column of each row as an int in row order, so assertions check both
        /// which rows came back and their order.
        /// </summary>
        private static int[] Ids(DataTable table, string column = "ProductionDataID")
        {
            return table.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[column])).ToArray();
        }

        /// <summary>
        /// Defect 21 gets an image file that was really stored, and defect 22 gets a path to no
        /// file. The read must load bytes for the first and leave DBNull for the second.
        /// </summary>
        [Fact]
        public void RecordComesBackWithDefectsStaffAndStoredImages()
        {
            byte[] png;
            using (Bitmap bitmap = new Bitmap(8, 6))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                png = stream.ToArray();
            }
            string imagePath = CommonModuleLogic.UpLoadImg("PM", DateTime.Now, png);
            TestDb.Exec("INSERT INTO TP_PM_DefectImage (ProductionDefectID, ImagePath) VALUES (21, '" + imagePath + "'), (22, 'UploadImages/PM/gone.jpg')");

            DataSet ds = Logic.GetProductionDataByID(2);
            Assert.Equal("B001", ds.Tables["TP_PM_ProductionData"].Rows[0]["BarCode"]);
            // Defect 21 has a null MissedUserID, which comes back as -1, so sorting gives -1 then
            // 1.
            Assert.Equal(new[] { -1, 1 }, Ids(ds.Tables["TP_PM_Defect"], "MissedUserID").OrderBy(i => i).ToArray());
            Assert.Equal(new[] { "Staff A", "Staff B" }, ds.Tables["TP_PM_DefectResponsible"].Rows.Cast<DataRow>().Select(r => r["StaffName"].ToString()).OrderBy(n => n).ToArray());
            Assert.Equal(new[] { 11 }, Ids(ds.Tables["TP_PM_DefectMissedResponsible"], "StaffID"));
            DataRow[] images = ds.Tables["TP_PM_DefectImage"].Select("", "ProductionDefectID");
            byte[] jpeg = (byte[])images[0]["SourcePathByte"];
            // The stored PNG comes back as JPEG bytes; FF D8 is the JPEG start-of-image marker.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2).ToArray());
            Assert.Equal(DBNull.Value, images[1]["SourcePathByte"]);
        }

        /// <summary>
        /// Records 5 and 6 meet every condition but belong to the other account or are invalid, so
        /// only 3 and 2 remain. Record 3 has the later time and the higher ID and comes first.
        /// GoodsTypeCode '001' also matches record 2, whose goods type code is '001001'.
        /// </summary>
        [Fact]
        public void SearchKeepsValidRecordsOfTheAccountMatchingEveryCondition()
        {
            SearchProductionDataEntity se = new SearchProductionDataEntity
            {
                GoodsTypeCode = "001", ProcedureID = 20, BeginDate = new DateTime(2026, 3, 2), EndDate = new DateTime(2026, 3, 2, 23, 59, 59)
            };
            Assert.Equal(new[] { 3, 2 }, Ids(Logic.GetProductionData(se, TestDb.User)));
            // UserCode 'U00' matches both U001 and U002 and so narrows nothing, and IsRework '1'
            // leaves only record 3.
            Assert.Equal(new[] { 3 }, Ids(Logic.GetProductionData(new SearchProductionDataEntity { IsRework = "1", UserCode = "U00" }, TestDb.User)));
            // The PDA search reads the scan-in table, where rows 2 and 7 are valid for B001 at
            // procedure 20 and row 8 is invalid.
            Assert.Equal(new[] { 7, 2 }, Ids(Logic.GetProductionDataPDA(new SearchProductionDataEntity { ProcedureID = 20, BarCode = "B001" }, TestDb.User)));
        }

        /// <summary>
        /// No user is passed, so record 5 of the other account counts with record 2 as two G100
        /// pieces at procedure 20. Invalid record 6 is left out, and ReworkedNum counts only record
        /// 3.
        /// </summary>
        [Fact]
        public void StatisticsCountRecordsPerProcedureAndGoods()
        {
            DataTable all = Logic.SearchProductionData(new SearchProductionDataEntity());
            Assert.Equal(new[] { "10|G100|1|0", "20|G100|2|0", "20|G101|1|1", "20|G102|1|0" },
                all.Rows.Cast<DataRow>().Select(r => r["ProcedureID"] + "|" + r["GoodsCode"] + "|" + r["ProductionNum"] + "|" + r["ReworkedNum"]).ToArray());
            // Records 2 and 5 pass, both G100. Record 1 is a day too early, record 3 is reworked,
            // and record 4 has another model type and organization.
            DataTable filtered = Logic.SearchProductionData(new SearchProductionDataEntity { ProcedureModelId = 6, OrganizationID = 5, IsRework = "0", BeginDate = new DateTime(2026, 3, 2) });
            Assert.Equal(new[] { "G100" }, filtered.Rows.Cast<DataRow>().Select(r => r["GoodsCode"].ToString()).ToArray());
        }

        [Fact]
        public void DeleteFlagsTheRecordAndItsDefectRows()
        {
            Assert.Equal(6, Logic.DeleteProductionDataByID(2));
            Assert.Equal(0, Logic.DeleteProductionDataByID(99));
            // The deleted record stays in the table but drops out of valid results, so a B001
            // search returns only record 1, and ID 99 matched nothing and returned 0.
            Assert.Equal(new[] { 1 }, Ids(Logic.GetProductionData(new SearchProductionDataEntity { BarCode = "B001" }, TestDb.User)));
            Assert.Equal("0", TestDb.Query("SELECT DISTINCT ValueFlag FROM TP_PM_Defect").Rows[0][0]);
        }
    }
}
