using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 员工进度奖惩实体
    /// </summary>
    public class PMProgressRAPEntity
    {
        /// <summary>
        /// 奖惩ID
        /// </summary>
        public int RAPID { get; set; }

        /// <summary>
        /// 员工ID
        /// </summary>
        public int StaffID { get; set; }

        /// <summary>
        /// 奖惩类型
        /// </summary>
        public int RAPType { get; set; }

        /// <summary>
        /// 原因
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// 奖惩日期
        /// </summary>
        public DateTime RAPDate { get; set; }

        /// <summary>
        /// 奖惩金额
        /// </summary>
        public decimal RAPAmount { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// 时间戳
        /// </summary>
        public DateTime? OPTimeStamp { get; set; }
    }
}
