namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 工序实体
    /// </summary>
    public class ProcedureEntity
    {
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
        /// 采集类型
        /// </summary>
        public int CollectType { get; set; }

        /// <summary>
        /// 交接类型
        /// </summary>
        public int DeliverType { get; set; }

        /// <summary>
        /// 计件类型
        /// </summary>
        public int PieceType { get; set; }

        /// <summary>
        /// 是否特殊返工
        /// </summary>
        public int IsSpecialRework { get; set; }

        /// <summary>
        /// 组织机构ID
        /// </summary>
        public int OrganizationID { get; set; }

        /// <summary>
        /// 生产线ID
        /// </summary>
        public int ProductionLineID { get; set; }

        /// <summary>
        /// 生产线编码
        /// </summary>
        public string ProductionlineCode { get; set; }

        /// <summary>
        /// 生产线名称
        /// </summary>
        public string ProductionlineName { get; set; }
    }
}
