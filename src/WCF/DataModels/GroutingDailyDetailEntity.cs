using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 注浆日报明细实体
    /// </summary>
    public class GroutingDailyDetailEntity
    {
        /// <summary>
        /// 注浆日报明细ID
        /// </summary>
        public int? GroutingDailyDetailID { get; set; }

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
        /// 成型线明细ID
        /// </summary>
        public int? GroutingLineDetailID { get; set; }

        /// <summary>
        /// 注浆日期
        /// </summary>
        public DateTime? GroutingDate { get; set; }

        /// <summary>
        /// 成型模具编码
        /// </summary>
        public string GroutingMouldCode { get; set; }

        /// <summary>
        /// 模具编码
        /// </summary>
        public string MouldCode { get; set; }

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
        /// 模具状态
        /// </summary>
        public int? GMouldStatus { get; set; }

        /// <summary>
        /// 注浆次数
        /// </summary>
        public decimal? GroutingCount { get; set; }

        /// <summary>
        /// 注浆标识
        /// </summary>
        public int? GroutingFlag { get; set; }

        /// <summary>
        /// 注浆标识是否变更
        /// </summary>
        public bool GroutingFlagIsChange { get; set; }

        /// <summary>
        /// 未注浆原因
        /// </summary>
        public int? NoGroutingRreason { get; set; }

        /// <summary>
        /// 成型工号ID
        /// </summary>
        public int? UserID { get; set; }

        /// <summary>
        /// 成型工号
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime? CreateTime { get; set; }

        /// <summary>
        /// 时间戳
        /// </summary>
        public DateTime? OPTimeStamp { get; set; }

        /// <summary>
        /// 是否在日期之间
        /// </summary>
        public bool isBetweenData { get; set; }

        /// <summary>
        /// 是否在成型线明细之间
        /// </summary>
        public bool isBetweenGroutingLineDetail { get; set; }

        /// <summary>
        /// 条码
        /// </summary>
        public string BarCodeStrList { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
    }
}
