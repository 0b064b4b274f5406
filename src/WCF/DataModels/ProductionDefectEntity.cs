using System.Collections.Generic;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 生产缺陷实体
    /// </summary>
    public class ProductionDefectEntity
    {
        /// <summary>
        /// 生产数据ID
        /// </summary>
        public int ProductionDataID { get; set; }

        /// <summary>
        /// 条码
        /// </summary>
        public string BarCode { get; set; }

        /// <summary>
        /// 生产线ID
        /// </summary>
        public int ProductionLineID { get; set; }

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
        public int ProcedureID { get; set; }

        /// <summary>
        /// 工序编码
        /// </summary>
        public string ProcedureCode { get; set; }

        /// <summary>
        /// 工序名称
        /// </summary>
        public string ProcedureName { get; set; }

        /// <summary>
        /// 工号ID
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// 工号
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// 工号名称
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 产品ID
        /// </summary>
        public int GoodsID { get; set; }

        /// <summary>
        /// 产品编码
        /// </summary>
        public string GoodsCode { get; set; }

        /// <summary>
        /// 产品名称
        /// </summary>
        public string GoodsName { get; set; }

        /// <summary>
        /// 缺陷ID
        /// </summary>
        public int DefectID { get; set; }

        /// <summary>
        /// 缺陷编码
        /// </summary>
        public string DefectCode { get; set; }

        /// <summary>
        /// 缺陷名称
        /// </summary>
        public string DefectName { get; set; }

        /// <summary>
        /// 缺陷位置ID
        /// </summary>
        public int? DefectPositionID { get; set; }

        /// <summary>
        /// 缺陷位置编码
        /// </summary>
        public string DefectPositionCode { get; set; }

        /// <summary>
        /// 缺陷位置名称
        /// </summary>
        public string DefectPositionName { get; set; }

        /// <summary>
        /// 报损责任标识
        /// </summary>
        public string ScrapResponFlag { get; set; }

        /// <summary>
        /// 缺陷生产数据ID
        /// </summary>
        public int? DefectProductionDataID { get; set; }

        /// <summary>
        /// 缺陷工序ID
        /// </summary>
        public int? DefectProcedureID { get; set; }

        /// <summary>
        /// 缺陷工序编码
        /// </summary>
        public string DefectProcedureCode { get; set; }

        /// <summary>
        /// 缺陷工序名称
        /// </summary>
        public string DefectProcedureName { get; set; }

        /// <summary>
        /// 缺陷工号ID
        /// </summary>
        public int? DefectUserID { get; set; }

        /// <summary>
        /// 缺陷工号
        /// </summary>
        public string DefectUserCode { get; set; }

        /// <summary>
        /// 缺陷工号名称
        /// </summary>
        public string DefectUserName { get; set; }

        /// <summary>
        /// 缺陷工种ID
        /// </summary>
        public int? DefectJobs { get; set; }

        /// <summary>
        /// 缺陷罚款
        /// </summary>
        public decimal? DefectFine { get; set; }

        /// <summary>
        /// 漏检工号ID
        /// </summary>
        public int? MissedUserID { get; set; }

        /// <summary>
        /// 漏检工号
        /// </summary>
        public string MissedUserCode { get; set; }

        /// <summary>
        /// 漏检工号名称
        /// </summary>
        public string MissedUserName { get; set; }

        /// <summary>
        /// 特殊缺陷标识
        /// </summary>
        public string SpecialDefect { get; set; }

        /// <summary>
        /// 缺陷扣数
        /// </summary>
        public decimal? DefectDeductionNum { get; set; }

        /// <summary>
        /// PDA标识（为空时非PDA）
        /// </summary>
        public string IsPDA { get; set; }

        /// <summary>
        /// 检验时间
        /// </summary>
        public string CheckTime { get; set; }

        /// <summary>
        /// PDA检验时间
        /// </summary>
        public string PDACheckTime { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// 缺陷责任人
        /// </summary>
        public List<DefectResponsibleEntity> DefectResponsibles { get; set; }

        /// <summary>
        /// 缺陷漏检责任人
        /// </summary>
        public List<DefectMissedResponsibleEntity> DefectMissedResponsibles { get; set; }

        /// <summary>
        /// 缺陷图片
        /// </summary>
        public List<DefectImageEntity> DefectImages { get; set; }
    }
}
