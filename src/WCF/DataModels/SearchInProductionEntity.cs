using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 在产品查询条件
    /// </summary>
    public class SearchInProductionEntity
    {
        /// <summary>
        /// 条码
        /// </summary>
        public string BarCode { get; set; }

        /// <summary>
        /// 生产线ID（逗号分隔）
        /// </summary>
        public string ProductionLineIDS { get; set; }

        /// <summary>
        /// 完成工序ID（逗号分隔）
        /// </summary>
        public string ProcedureIDS { get; set; }

        /// <summary>
        /// 产品ID（逗号分隔）
        /// </summary>
        public string GoodsIDS { get; set; }

        /// <summary>
        /// 工号ID（逗号分隔）
        /// </summary>
        public string UserIDS { get; set; }

        /// <summary>
        /// 成型线ID（逗号分隔）
        /// </summary>
        public string GroutingLineIDS { get; set; }

        /// <summary>
        /// 模具类型ID（逗号分隔）
        /// </summary>
        public string GMouldTypeIDS { get; set; }

        /// <summary>
        /// 创建时间（开始）
        /// </summary>
        public DateTime? CreateTimeStart { get; set; }

        /// <summary>
        /// 创建时间（结束）
        /// </summary>
        public DateTime? CreateTimeEnd { get; set; }
    }
}
