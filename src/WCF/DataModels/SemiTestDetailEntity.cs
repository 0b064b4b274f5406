using System;
using System.Collections.Generic;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 半成品检测明细实体（保存及查询条件）
    /// </summary>
    public class SemiTestDetailEntity
    {
        /// <summary>
        /// 成型工号ID
        /// </summary>
        public int? GroutingUserID { get; set; }

        /// <summary>
        /// 产品ID
        /// </summary>
        public int? GoodsID { get; set; }

        /// <summary>
        /// 产品编码
        /// </summary>
        public string GoodsCode { get; set; }

        /// <summary>
        /// 产品名称
        /// </summary>
        public string GoodsName { get; set; }

        /// <summary>
        /// 检测数
        /// </summary>
        public decimal? TestNum { get; set; }

        /// <summary>
        /// 报损数
        /// </summary>
        public decimal? ScrapNum { get; set; }

        /// <summary>
        /// 报损原因
        /// </summary>
        public string ScrapReason { get; set; }

        /// <summary>
        /// 反馈
        /// </summary>
        public string Feedback { get; set; }

        /// <summary>
        /// 检测缺陷
        /// </summary>
        public List<SemiTestDefectEntity> SemiTestDefects { get; set; }

        /// <summary>
        /// 产品ID（逗号分隔，查询条件）
        /// </summary>
        public string GoodsIDS { get; set; }

        /// <summary>
        /// 检测工号ID（逗号分隔，查询条件）
        /// </summary>
        public string TestUserIDS { get; set; }

        /// <summary>
        /// 成型工号ID（逗号分隔，查询条件）
        /// </summary>
        public string GroutingUserIDS { get; set; }

        /// <summary>
        /// 检测类型（查询条件）
        /// </summary>
        public int? SemiTestType { get; set; }

        /// <summary>
        /// 备注（查询条件）
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// 工号权限（查询条件）
        /// </summary>
        public string UserPurviews { get; set; }

        /// <summary>
        /// 检测日期（开始，查询条件）
        /// </summary>
        public DateTime? SemiTestDateStart { get; set; }

        /// <summary>
        /// 检测日期（结束，查询条件）
        /// </summary>
        public DateTime? SemiTestDateEnd { get; set; }
    }
}
