using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 工号注浆数量查询条件
    /// </summary>
    public class GroutingCountByUserEntity
    {
        /// <summary>
        /// 注浆日期（开始）
        /// </summary>
        public DateTime? GroutingDateS { get; set; }

        /// <summary>
        /// 注浆日期（结束）
        /// </summary>
        public DateTime? GroutingDateE { get; set; }

        /// <summary>
        /// 成型线编码
        /// </summary>
        public string GroutingLineCode { get; set; }

        /// <summary>
        /// 工号ID
        /// </summary>
        public int? UserId { get; set; }

        /// <summary>
        /// 工号ID（逗号分隔）
        /// </summary>
        public string UserIds { get; set; }

        /// <summary>
        /// 工号
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// 产品ID
        /// </summary>
        public int? GoodsId { get; set; }

        /// <summary>
        /// 产品ID（逗号分隔）
        /// </summary>
        public string GoodsIds { get; set; }

        /// <summary>
        /// 产品类别编码
        /// </summary>
        public string GoodsTypeCode { get; set; }

        /// <summary>
        /// 产品编码
        /// </summary>
        public string GoodsCode { get; set; }
    }
}
