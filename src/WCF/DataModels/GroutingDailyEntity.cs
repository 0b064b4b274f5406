using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 注浆日报实体（保存及查询条件）
    /// </summary>
    public class GroutingDailyEntity
    {
        /// <summary>
        /// 注浆日报ID
        /// </summary>
        public int? GroutingDailyID { get; set; }

        /// <summary>
        /// 成型线ID
        /// </summary>
        public int? GroutingLineID { get; set; }

        /// <summary>
        /// 成型线编码
        /// </summary>
        public string GroutingLineCode { get; set; }

        /// <summary>
        /// 成型线名称
        /// </summary>
        public string GroutingLineName { get; set; }

        /// <summary>
        /// 注浆日期（查询时为开始日期）
        /// </summary>
        public DateTime? GroutingDate { get; set; }

        /// <summary>
        /// 注浆日期（查询结束日期）
        /// </summary>
        public DateTime? GroutingDateEnd { get; set; }

        /// <summary>
        /// 成型模具编码
        /// </summary>
        public string GroutingMouldCode { get; set; }

        /// <summary>
        /// 产品编码
        /// </summary>
        public string GoodsCode { get; set; }

        /// <summary>
        /// 产品名称
        /// </summary>
        public string GoodsName { get; set; }

        /// <summary>
        /// 注浆标识
        /// </summary>
        public int? GroutingFlag { get; set; }

        /// <summary>
        /// 报废标识
        /// </summary>
        public int? ScrapFlag { get; set; }

        /// <summary>
        /// 模具类型ID
        /// </summary>
        public int? GMouldTypeID { get; set; }

        /// <summary>
        /// 模具数量
        /// </summary>
        public int? MouldQuantity { get; set; }

        /// <summary>
        /// 是否可多次注浆
        /// </summary>
        public int? CanManyTimes { get; set; }

        /// <summary>
        /// 成型工号ID
        /// </summary>
        public int? UserID { get; set; }

        /// <summary>
        /// 成型工号
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// 权限类型
        /// </summary>
        public int? Purview { get; set; }

        /// <summary>
        /// 有效标识
        /// </summary>
        public int? ValueFlag { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
    }
}
