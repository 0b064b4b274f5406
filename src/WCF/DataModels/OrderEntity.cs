using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 生产订单实体（保存及查询条件）
    /// </summary>
    public class OrderEntity
    {
        /// <summary>
        /// 订单ID
        /// </summary>
        public int OrderID { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get; set; }

        /// <summary>
        /// 订单日期
        /// </summary>
        public DateTime OrderDate { get; set; }

        /// <summary>
        /// 订单日期（开始，查询条件）
        /// </summary>
        public DateTime? OrderFromDate { get; set; }

        /// <summary>
        /// 订单日期（结束，查询条件）
        /// </summary>
        public DateTime? OrderToDate { get; set; }

        /// <summary>
        /// 有效标识（锁定状态）
        /// </summary>
        public int ValueFlag { get; set; }

        /// <summary>
        /// 有效标识（逗号分隔，查询条件）
        /// </summary>
        public string ValueFlagList { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
    }
}
