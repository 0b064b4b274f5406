using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 员工进度奖惩查询条件
    /// </summary>
    public class SearchProgressRAPEntity
    {
        /// <summary>
        /// 奖惩ID列表
        /// </summary>
        public int[] IDList { get; set; }

        /// <summary>
        /// 员工ID
        /// </summary>
        public int? StaffID { get; set; }

        /// <summary>
        /// 奖惩类型
        /// </summary>
        public int? RAPType { get; set; }

        /// <summary>
        /// 奖惩日期（开始）
        /// </summary>
        public DateTime? StartRAPDate { get; set; }

        /// <summary>
        /// 奖惩日期（结束）
        /// </summary>
        public DateTime? EndRAPDate { get; set; }

        /// <summary>
        /// 奖惩金额（开始）
        /// </summary>
        public decimal? StartRAPAmount { get; set; }

        /// <summary>
        /// 奖惩金额（结束）
        /// </summary>
        public decimal? EndRAPAmount { get; set; }

        /// <summary>
        /// 审核状态
        /// </summary>
        public int? AuditStatus { get; set; }

        /// <summary>
        /// 结算标识
        /// </summary>
        public string SettlementFlag { get; set; }

        /// <summary>
        /// 有效标识
        /// </summary>
        public string ValueFlag { get; set; }
    }
}
