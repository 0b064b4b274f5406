using System;
using System.Collections.Generic;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 半成品检测实体（保存及查询条件）
    /// </summary>
    public class SemiTestEntity
    {
        /// <summary>
        /// 半成品检测ID
        /// </summary>
        public int SemiTestID { get; set; }

        /// <summary>
        /// 检测类型
        /// </summary>
        public int? SemiTestType { get; set; }

        /// <summary>
        /// 检测日期
        /// </summary>
        public DateTime TestDate { get; set; }

        /// <summary>
        /// 检测工号ID
        /// </summary>
        public int TestUserID { get; set; }

        /// <summary>
        /// 检测工号ID（逗号分隔，查询条件）
        /// </summary>
        public string TestUserIDS { get; set; }

        /// <summary>
        /// 审核状态
        /// </summary>
        public int? AuditStatus { get; set; }

        /// <summary>
        /// 审核人
        /// </summary>
        public int? Auditor { get; set; }

        /// <summary>
        /// 审核日期
        /// </summary>
        public DateTime? AuditlDate { get; set; }

        /// <summary>
        /// 有效标识
        /// </summary>
        public int? ValueFlag { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// 开始日期（查询条件）
        /// </summary>
        public DateTime? beginDate { get; set; }

        /// <summary>
        /// 结束日期（查询条件）
        /// </summary>
        public DateTime? endDate { get; set; }

        /// <summary>
        /// 检测明细
        /// </summary>
        public List<SemiTestDetailEntity> SemiTestDetails { get; set; }
    }
}
