using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// FPM2110废品回收查询条件
    /// </summary>
    public class FPM2110_SE
    {
        /// <summary>
        /// 生产线ID（逗号分隔）
        /// </summary>
        public string ProductionLineIDS { get; set; }

        /// <summary>
        /// 工序ID（逗号分隔）
        /// </summary>
        public string ProcedureIDS { get; set; }

        /// <summary>
        /// 操作时间（开始）
        /// </summary>
        public DateTime? UpdateTimeStart { get; set; }

        /// <summary>
        /// 操作时间（结束）
        /// </summary>
        public DateTime? UpdateTimeEnd { get; set; }

        /// <summary>
        /// 报损日期（开始）
        /// </summary>
        public DateTime? ScrapDataStart { get; set; }

        /// <summary>
        /// 报损日期（结束）
        /// </summary>
        public DateTime? ScrapDataEnd { get; set; }

        /// <summary>
        /// 条码
        /// </summary>
        public string Barcode { get; set; }

        /// <summary>
        /// 产品等级分类ID
        /// </summary>
        public int? GooddLevelTypeID { get; set; }
    }
}
