/*
 * Checks the finished-product calls of PMModuleLogicDAL and PMModuleLogic. These cover orders,
 * handing products over to an order, moving or cancelling a handover, returning a product to
 * production, the filtered product query and logo changes. The constructor empties the tables
 * these calls touch and seeds one account, one product type and product, two logos and three
 * barcodes, B001 to B003, with their grouting rows. It also adds one production record for B003
 * and restarts the order sequence, so the first order saved gets ID 1. Result reads the answer of
 * a DAL call as a number.
 */
using System.Data;
using Brisalin.LANLEVO.PRD.Service.PMModuleLogic;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Xunit;
using Logic = Brisalin.LANLEVO.PRD.Service.PMModuleLogic.PMModuleLogic;

namespace PMModuleLogic.Tests
{
    public class FinishedProductTests
    {
        public FinishedProductTests()
        {
            TestDb.Exec(@"TRUNCATE TP_MST_Account, TP_MST_Goods, TP_MST_GoodsType, TP_MST_Logo, TP_PM_Order, TP_PM_GroutingDailyDetail,
                TP_PM_FinishedProduct, TP_PM_FHUndo, TP_PM_InProduction, TP_PM_ProductionData, TP_PM_ProductionDataIn,
                TP_PM_LogoChangedRecord, TSAP_LANDETRA_FinishedProduct, TP_MST_SystemSetting, TP_PC_Procedure;
INSERT INTO TP_PC_Procedure (ProcedureID, AccountID, LogoID) VALUES (10, 1, 2), (20, 1, NULL);
ALTER SEQUENCE SEQ_PM_Order_OrderID RESTART;
INSERT INTO TP_MST_Account VALUES (1, 'W');
INSERT INTO TP_MST_GoodsType (GoodsTypeID, GoodsTypeCode) VALUES (1, '01');
INSERT INTO TP_MST_Goods (GoodsID, GoodsCode, GoodsTypeID, MaterialCode) VALUES (1, 'T100', 1, 'M100');
INSERT INTO TP_MST_Logo VALUES (1, 'L1', 'Brand A', 'A'), (2, 'L2', 'Brand B', 'B');
INSERT INTO TP_PM_GroutingDailyDetail (GroutingDailyDetailID, GroutingDailyID, GoodsID, GoodsCode, AccountID, BarCode, LogoID, OnlyCode) VALUES
    (1, 1, 1, 'T100', 1, 'B001', 1, '0001'), (2, 1, 1, 'T100', 1, 'B002', 1, '0002'), (3, 1, 1, 'T100', 1, 'B003', 1, '0003');
INSERT INTO TP_PM_FinishedProduct (BarCode, AccountID, AccountDate, CreateTime, GoodsID, GoodsCode, GoodsLevelID, GoodsLevelTypeID,
    GroutingDailyDetailID, GroutingLineID, LogoID) VALUES
    ('B001', 1, '2026-11-10', '2026-11-10 09:00', 1, 'T100', 1, 4, 1, 5, 1),
    ('B002', 1, '2026-11-11', '2026-11-11 09:00', 1, 'T100', 1, 4, 2, 5, 1),
    ('B003', 1, '2026-11-12', '2026-11-12 09:00', 1, 'T100', 1, 4, 3, 6, 1);
INSERT INTO TP_PM_ProductionData (ProductionDataID, BarCode, ProcedureID, GoodsID, AccountID, ValueFlag, CreateTime, LogoID) VALUES
    (100, 'B003', 20, 1, 1, '1', '2026-11-12 09:00', 1)");
        }

        private static int Result(ServiceResultEntity r)
        {
            return System.Convert.ToInt32(r.Result);
        }

        [Fact]
        public void OrderTakesTwoProductsOneMovesOneIsHandedBack()
        {
            OrderEntity order = new OrderEntity { OrderNo = "SO-01", OrderDate = new System.DateTime(2026, 11, 15), ValueFlag = 1 };
            Assert.Equal(1, Result(PMModuleLogicDAL.SaveOrder(order, TestDb.User)));
            Assert.Equal(1, Result(PMModuleLogicDAL.SaveOrder(new OrderEntity { OrderNo = "SO-02", OrderDate = new System.DateTime(2026, 11, 16), ValueFlag = 1 }, TestDb.User)));
            // Order 1 is SO-01, given by the restarted sequence. Its flag is set to 2 so that the
            // order list filter below finds it.
            Assert.Equal(1, Result(PMModuleLogicDAL.ChangeOrderFlag(new OrderEntity { OrderID = 1, ValueFlag = 2 }, TestDb.User)));
            DataTable dt = new DataTable();
            dt.Columns.Add("barcode");
            dt.Rows.Add("B001");
            dt.Rows.Add("B002");
            // The table needs a 'barcode' column; B001 and B002 both go to order 1.
            Assert.Equal(1, Result(PMModuleLogicDAL.SaveFinishedHandover(1, dt, TestDb.User)));
            Assert.Equal(1, Result(PMModuleLogicDAL.SaveChangeFinishedHandoverByBarcode("B002", 2, TestDb.User)));
            Assert.Equal(1, Result(PMModuleLogicDAL.SaveCancelFinishedHandoverByBarcode("B001", TestDb.User)));

            DataTable handed = Logic.GetFinishedHandover(new SearchFinishedProductEntity { GoodsTypeCode = "01" }, TestDb.User).Tables[0];
            Assert.Single(handed.Rows);
            Assert.Equal("SO-02", handed.Rows[0]["OrderNo"]);
            // The finished barcode is built from the seed data: material code M100, account code
            // W, logo 1's last column A and the grouting row's OnlyCode 0002.
            Assert.Equal("M100WA0002", handed.Rows[0]["FinishedBarCode"]);
            Assert.Equal("2", Logic.GetOrderList(new OrderEntity { ValueFlagList = "2" }, TestDb.User).Tables[0].Rows[0]["ValueFlag"]);
            // Cancelling B001 leaves a row for its grouting record 1 in the undo table.
            Assert.Single(TestDb.Query("select 1 from TP_PM_FHUndo where GroutingDailyDetailID = 1").Rows);
        }

        [Fact]
        public void RepeatedOrderNumberAndBadHandoverBarcodesAreRefused()
        {
            PMModuleLogicDAL.SaveOrder(new OrderEntity { OrderNo = "SO-01", ValueFlag = 1 }, TestDb.User);
            // Saving the same order number again is refused with -1.
            Assert.Equal(-1, Result(PMModuleLogicDAL.SaveOrder(new OrderEntity { OrderNo = "SO-01", ValueFlag = 1 }, TestDb.User)));
            DataTable dt = new DataTable();
            dt.Columns.Add("barcode");
            dt.Rows.Add("B001");
            // The order saved first gets ID 1 from the restarted sequence, so this handover goes
            // to it.
            Assert.Equal(1, Result(PMModuleLogicDAL.SaveFinishedHandover(1, dt, TestDb.User)));
            // the batch stops at the handed-over barcode and B002 before it is rolled back
            dt.Rows[0][0] = "B002";
            dt.Rows.Add("B001");
            Assert.Equal(-2, Result(PMModuleLogicDAL.SaveFinishedHandover(1, dt, TestDb.User)));
            dt.Rows.Clear();
            dt.Rows.Add("X999");
            // An unknown barcode in a batch gives -1. The single-barcode check below gives -8 for
            // that barcode and -1 for B001, which is already handed over.
            Assert.Equal(-1, Result(PMModuleLogicDAL.SaveFinishedHandover(1, dt, TestDb.User)));
            Assert.Equal(-1, Result(Logic.FinishedHandoverBarcode("B001", TestDb.User)));
            Assert.Equal(-8, Result(Logic.FinishedHandoverBarcode("X999", TestDb.User)));
            Assert.Equal(1, Result(Logic.CancelFinishedHandoverBarcode("B001", TestDb.User)));
            // B002 was never handed over, because its batch was rolled back, so its cancel is
            // refused. The query that follows checks that no handover user was left on it.
            Assert.Equal(-1, Result(Logic.CancelFinishedHandoverBarcode("B002", TestDb.User)));
            Assert.Empty(TestDb.Query("select 1 from TP_PM_FinishedProduct where BarCode = 'B002' and FHUserCode is not null").Rows);
        }

        [Fact]
        public void FinishedProductReturnsToProductionUnlessHandedOver()
        {
            // B003 goes back to production with its grade, GoodsLevelID 1, and the call answers 4.
            Assert.Equal(4, Result(PMModuleLogicDAL.AddChancelFinishedproduct("B003", TestDb.User)));
            Assert.Single(TestDb.Query("select 1 from TP_PM_InProduction where BarCode = 'B003' and GoodsLevelID = 1").Rows);
            // A second return of the same barcode is refused with -1.
            Assert.Equal(-1, Result(PMModuleLogicDAL.AddChancelFinishedproduct("B003", TestDb.User)));
            TestDb.Exec("UPDATE TP_PM_FinishedProduct SET FHUserCode = 'U001' WHERE BarCode = 'B001'");
            // A product that has a handover user set gives -200.
            Assert.Equal(-200, Result(PMModuleLogicDAL.AddChancelFinishedproduct("B001", TestDb.User)));
        }

        [Fact]
        public void FinishedProductQueryFiltersByListsAndDates()
        {
            SearchFinishedProductEntity se = new SearchFinishedProductEntity
            {
                GroutingLineIDS = "5",
                AccountDateStart = new System.DateTime(2026, 11, 11),
                AccountDateEnd = new System.DateTime(2026, 11, 12)
            };
            DataTable dt = Logic.GetFinishedProductionData(se, TestDb.User).Tables[0];
            Assert.Single(dt.Rows);
            Assert.Equal("B002", dt.Rows[0]["BarCode"]);
            Assert.Equal("Brand A", dt.Rows[0]["LogoName"]);
        }

        [Fact]
        public void LogosAreChangedRecordedAndRead()
        {
            // Only B001 starts with a handover order; the call with both barcodes and order 2
            // answers 1.
            TestDb.Exec("UPDATE TP_PM_FinishedProduct SET FHOrderID = 1 WHERE BarCode = 'B001'");
            Assert.Equal(1, PMModuleLogicDAL.SetHandoveredOrder(new[] { "B001", "B002" }, 2, TestDb.User));
            Assert.Equal(1, PMModuleLogicDAL.SaveBarCodeLogo("B003", 2, TestDb.User));
            // The unknown X999 does not stop the call, which answers 6.
            Assert.Equal(6, PMModuleLogicDAL.SetFinishedLogo(new[] { "B001", "B002", "X999" }, 2, TestDb.User));
            Assert.Equal("Brand B", Logic.GetBarCodeLogoID("B003", TestDb.User).Tables[0].Rows[0]["LogoName"]);
            // For an unknown barcode the whole result is null, not an empty DataSet.
            Assert.Null(Logic.GetBarCodeLogoID("X999", TestDb.User));
            Assert.Equal(2, Logic.GetLogoID(10, TestDb.User));
            // Procedure 10 has logo 2; procedure 20 has none and gives 0.
            Assert.Equal(0, Logic.GetLogoID(20, TestDb.User));
            // All three seeded products started with logo 1, and three changes from 1 to 2 are
            // recorded.
            Assert.Equal(3, TestDb.Query("select 1 from TP_PM_LogoChangedRecord where OldLogoID = 1 and NewLogoID = 2").Rows.Count);
        }
    }
}
