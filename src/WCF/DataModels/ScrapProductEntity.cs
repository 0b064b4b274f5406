using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 报损产品实体（保存及查询条件）
    /// </summary>
    public class ScrapProductEntity
    {
        /// <summary>
        /// 报损产品ID
        /// </summary>
        public int? ScrapProductID { get; set; }

        /// <summary>
        /// 条码
        /// </summary>
        public string BarCode { get; set; }

        /// <summary>
        /// 生产数据ID
        /// </summary>
        public int? ProductionDataID { get; set; }

        /// <summary>
        /// 生产线ID
        /// </summary>
        public int? ProductionLineID { get; set; }

        /// <summary>
        /// 生产线编码
        /// </summary>
        public string ProductionLineCode { get; set; }

        /// <summary>
        /// 生产线名称
        /// </summary>
        public string ProductionLineName { get; set; }

        /// <summary>
        /// 工序ID
        /// </summary>
        public int? ProcedureID { get; set; }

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
        /// 产品等级ID
        /// </summary>
        public int? GoodsLevelID { get; set; }

        /// <summary>
        /// 产品等级分类ID
        /// </summary>
        public int? GoodsLevelTypeID { get; set; }

        /// <summary>
        /// 注浆日报ID
        /// </summary>
        public int? GroutingDailyID { get; set; }

        /// <summary>
        /// 注浆日报明细ID
        /// </summary>
        public int? GroutingDailyDetailID { get; set; }

        /// <summary>
        /// 注浆日期
        /// </summary>
        public DateTime? GroutingDate { get; set; }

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
        /// 成型模具编码
        /// </summary>
        public string GroutingMouldCode { get; set; }

        /// <summary>
        /// 模具编码
        /// </summary>
        public string MouldCode { get; set; }

        /// <summary>
        /// 模具类型ID
        /// </summary>
        public int? GMouldTypeID { get; set; }

        /// <summary>
        /// 成型工号ID
        /// </summary>
        public int? GroutingUserID { get; set; }

        /// <summary>
        /// 成型工号
        /// </summary>
        public string GroutingUserCode { get; set; }

        /// <summary>
        /// 注浆次数
        /// </summary>
        public decimal? GroutingNum { get; set; }

        /// <summary>
        /// 是否公坯
        /// </summary>
        public int? IsPublicBody { get; set; }

        /// <summary>
        /// 是否重烧
        /// </summary>
        public int? IsReFire { get; set; }

        /// <summary>
        /// 商标ID
        /// </summary>
        public int? LogoID { get; set; }

        /// <summary>
        /// 特殊修补标识
        /// </summary>
        public int? SpecialRepairflag { get; set; }

        /// <summary>
        /// 报损类型
        /// </summary>
        public int? ScrapType { get; set; }

        /// <summary>
        /// 责任类型
        /// </summary>
        public object ResponType { get; set; }

        /// <summary>
        /// 报损原因
        /// </summary>
        public string Rreason { get; set; }

        /// <summary>
        /// 报损日期（查询时为开始日期）
        /// </summary>
        public DateTime? ScrapDate { get; set; }

        /// <summary>
        /// 报损日期（查询结束日期）
        /// </summary>
        public DateTime? ScrapDateEnd { get; set; }

        /// <summary>
        /// 报损罚款
        /// </summary>
        public decimal ScrapFine { get; set; }

        /// <summary>
        /// 账务日期
        /// </summary>
        public DateTime? AccountDate { get; set; }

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
        /// 审核意见
        /// </summary>
        public string AuditOpinion { get; set; }

        /// <summary>
        /// 是否计入质量统计
        /// </summary>
        public int? IsQualityStatistics { get; set; }

        /// <summary>
        /// 责任工序编码（查询条件）
        /// </summary>
        public string ResponProcedureCode { get; set; }

        /// <summary>
        /// 责任工序名称（查询条件）
        /// </summary>
        public string ResponProcedureName { get; set; }

        /// <summary>
        /// 责任工号（查询条件）
        /// </summary>
        public string ResponUserCode { get; set; }

        /// <summary>
        /// 时间戳
        /// </summary>
        public DateTime? OPTimeStamp { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
    }
}
