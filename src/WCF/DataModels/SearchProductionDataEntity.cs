using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 生产数据查询条件
    /// </summary>
    public class SearchProductionDataEntity
    {
        /// <summary>
        /// 工序ID
        /// </summary>
        public int? ProcedureID { get; set; }

        /// <summary>
        /// 条码
        /// </summary>
        public string BarCode { get; set; }

        /// <summary>
        /// 产品编码
        /// </summary>
        public string GoodsCode { get; set; }

        /// <summary>
        /// 产品名称
        /// </summary>
        public string GoodsName { get; set; }

        /// <summary>
        /// 产品类别编码
        /// </summary>
        public string GoodsTypeCode { get; set; }

        /// <summary>
        /// 工号
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// 组织机构ID
        /// </summary>
        public int? OrganizationID { get; set; }

        /// <summary>
        /// 工序模型类型
        /// </summary>
        public int? ProcedureModelId { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// 是否返工
        /// </summary>
        public string IsRework { get; set; }

        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime? BeginDate { get; set; }

        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// 窑炉编码
        /// </summary>
        public string KilnCode { get; set; }

        /// <summary>
        /// 窑车编码
        /// </summary>
        public string KilnCarCode { get; set; }

        /// <summary>
        /// 窑车位置
        /// </summary>
        public int? KilnCarPosition { get; set; }
    }
}
