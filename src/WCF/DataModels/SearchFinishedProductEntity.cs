using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 成品查询条件
    /// </summary>
    public class SearchFinishedProductEntity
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
        /// 产品ID（逗号分隔）
        /// </summary>
        public string GoodsIDS { get; set; }

        /// <summary>
        /// 成型线ID（逗号分隔）
        /// </summary>
        public string GroutingLineIDS { get; set; }

        /// <summary>
        /// 模具类型ID（逗号分隔）
        /// </summary>
        public string GMouldTypeIDS { get; set; }

        /// <summary>
        /// 账务日期（开始）
        /// </summary>
        public DateTime? AccountDateStart { get; set; }

        /// <summary>
        /// 账务日期（结束）
        /// </summary>
        public DateTime? AccountDateEnd { get; set; }

        /// <summary>
        /// 创建时间（开始）
        /// </summary>
        public DateTime? CreateTimeStart { get; set; }

        /// <summary>
        /// 创建时间（结束）
        /// </summary>
        public DateTime? CreateTimeEnd { get; set; }

        /// <summary>
        /// 发货时间（开始）
        /// </summary>
        public DateTime? FHTimeStart { get; set; }

        /// <summary>
        /// 发货时间（结束）
        /// </summary>
        public DateTime? FHTimeEnd { get; set; }

        /// <summary>
        /// 发货工号
        /// </summary>
        public string FHUserCode { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }

        /// <summary>
        /// 产品类别编码
        /// </summary>
        public string GoodsTypeCode { get; set; }

        /// <summary>
        /// 产品型号
        /// </summary>
        public string GoodsModel { get; set; }

        /// <summary>
        /// 商标ID（逗号分隔）
        /// </summary>
        public string LogoIDS { get; set; }
    }
}
