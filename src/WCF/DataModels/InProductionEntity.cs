using System;
using System.Data;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 在产品实体
    /// </summary>
    public class InProductionEntity
    {
        /// <summary>
        /// 条码
        /// </summary>
        public string BarCode { get; set; }

        /// <summary>
        /// 生产数据ID
        /// </summary>
        public int ProductionDataID { get; set; }

        /// <summary>
        /// 工号ID
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// 流程工序ID
        /// </summary>
        public int FlowProcedureID { get; set; }

        /// <summary>
        /// 工序ID
        /// </summary>
        public int ProcedureID { get; set; }

        /// <summary>
        /// 完成工序ID
        /// </summary>
        public int? CompleteProcedureID { get; set; }

        /// <summary>
        /// 完成工序名称
        /// </summary>
        public string CompleteProcedureName { get; set; }

        /// <summary>
        /// 工序模型
        /// </summary>
        public int ProcedureModel { get; set; }

        /// <summary>
        /// 工序模型类型
        /// </summary>
        public int ModelType { get; set; }

        /// <summary>
        /// 缺陷标识
        /// </summary>
        public int DefectFlag { get; set; }

        /// <summary>
        /// 返工工序ID
        /// </summary>
        public int? ReworkProcedureID { get; set; }

        /// <summary>
        /// 是否公坯
        /// </summary>
        public int? IsPublicBody { get; set; }

        /// <summary>
        /// 是否重烧
        /// </summary>
        public int? IsReFire { get; set; }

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
        /// 工序ID（逗号分隔，查询条件）
        /// </summary>
        public string ProcedureIDS { get; set; }

        /// <summary>
        /// 产品ID（逗号分隔，查询条件）
        /// </summary>
        public string GoodsCodeList { get; set; }

        /// <summary>
        /// 产品类别编码（查询条件）
        /// </summary>
        public string GoodsTypeCode { get; set; }

        /// <summary>
        /// 完成日期（开始，查询条件）
        /// </summary>
        public DateTime? StartCompleteDate { get; set; }

        /// <summary>
        /// 完成日期（结束，查询条件）
        /// </summary>
        public DateTime? EndCompleteDate { get; set; }

        /// <summary>
        /// 工号表
        /// </summary>
        public DataTable UserTable { get; set; }
    }
}
