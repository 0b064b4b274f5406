using System;
using System.Collections.Generic;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 生产数据实体
    /// </summary>
    public class ProductionDataEntity
    {
        /// <summary>
        /// 生产数据ID
        /// </summary>
        public int ProductionDataID { get; set; }

        /// <summary>
        /// 条码
        /// </summary>
        public string Barcode { get; set; }

        /// <summary>
        /// 集中批次号
        /// </summary>
        public string CentralizedBatchNo { get; set; }

        /// <summary>
        /// 班次ID
        /// </summary>
        public int? ClassesSettingID { get; set; }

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
        /// 完成工序ID
        /// </summary>
        public int CompleteProcedureID { get; set; }

        /// <summary>
        /// 工序ID
        /// </summary>
        public int? ProcedureID { get; set; }

        /// <summary>
        /// 工序编码
        /// </summary>
        public string ProcedureCode { get; set; }

        /// <summary>
        /// 工序名称
        /// </summary>
        public string ProcedureName { get; set; }

        /// <summary>
        /// 工序模型
        /// </summary>
        public int ProcedureModel { get; set; }

        /// <summary>
        /// 工序模型类型
        /// </summary>
        public int ModelType { get; set; }

        /// <summary>
        /// 节点类型
        /// </summary>
        public int NodeType { get; set; }

        /// <summary>
        /// 计件类型
        /// </summary>
        public int PieceType { get; set; }

        /// <summary>
        /// 组织机构ID
        /// </summary>
        public int OrganizationID { get; set; }

        /// <summary>
        /// 返工工序ID
        /// </summary>
        public int? ReworkProcedureID { get; set; }

        /// <summary>
        /// 返工工序编码
        /// </summary>
        public string ReworkProcedureCode { get; set; }

        /// <summary>
        /// 返工工序名称
        /// </summary>
        public string ReworkProcedureName { get; set; }

        /// <summary>
        /// 缺陷标识
        /// </summary>
        public int DefectFlag { get; set; }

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
        /// 产品等级
        /// </summary>
        public int GoodsGrade { get; set; }

        /// <summary>
        /// 产品等级ID
        /// </summary>
        public int? GoodsLevelID { get; set; }

        /// <summary>
        /// 产品等级分类ID
        /// </summary>
        public int? GoodsLevelTypeID { get; set; }

        /// <summary>
        /// 原产品等级分类ID
        /// </summary>
        public int? OrgGoodsLevelTypeID { get; set; }

        /// <summary>
        /// 注浆日报明细ID
        /// </summary>
        public int? GroutingDailyDetailID { get; set; }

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
        /// 是否公坯
        /// </summary>
        public int IsPublicBody { get; set; }

        /// <summary>
        /// 是否重烧
        /// </summary>
        public int IsReFire { get; set; }

        /// <summary>
        /// 是否已返工
        /// </summary>
        public int IsReworked { get; set; }

        /// <summary>
        /// 是否报损
        /// </summary>
        public int IsScrap { get; set; }

        /// <summary>
        /// 商标ID
        /// </summary>
        public int? LogoID { get; set; }

        /// <summary>
        /// 特殊修补标识
        /// </summary>
        public int SpecialRepairflag { get; set; }

        /// <summary>
        /// 窑炉ID
        /// </summary>
        public int? KilnID { get; set; }

        /// <summary>
        /// 窑炉编码
        /// </summary>
        public string KilnCode { get; set; }

        /// <summary>
        /// 窑炉名称
        /// </summary>
        public string KilnName { get; set; }

        /// <summary>
        /// 窑车ID
        /// </summary>
        public int? KilnCarID { get; set; }

        /// <summary>
        /// 窑车编码
        /// </summary>
        public string KilnCarCode { get; set; }

        /// <summary>
        /// 窑车名称
        /// </summary>
        public string KilnCarName { get; set; }

        /// <summary>
        /// 窑车批次号
        /// </summary>
        public string KilnCarBatchNo { get; set; }

        /// <summary>
        /// 窑车位置
        /// </summary>
        public int? KilnCarPosition { get; set; }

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
        /// 创建时间
        /// </summary>
        public DateTime? CreateTime { get; set; }

        /// <summary>
        /// 时间戳
        /// </summary>
        public DateTime? OPTimeStamp { get; set; }

        /// <summary>
        /// PDA时间戳（格式DD-MM-YYHH12.MI.SS.FFAM）
        /// </summary>
        public string OPTimeStampPDA { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// 生产缺陷
        /// </summary>
        public List<ProductionDefectEntity> ProductionDefects { get; set; }
    }
}
