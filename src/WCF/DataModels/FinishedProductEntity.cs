namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 成品实体
    /// </summary>
    public class FinishedProductEntity
    {
        /// <summary>
        /// 条码
        /// </summary>
        public string BarCode { get; set; }

        /// <summary>
        /// 产品等级ID
        /// </summary>
        public int? GoodsLevelID { get; set; }

        /// <summary>
        /// 产品等级分类ID
        /// </summary>
        public int? GoodsLevelTypeID { get; set; }

        /// <summary>
        /// 商标ID
        /// </summary>
        public int? LogoID { get; set; }
    }
}
