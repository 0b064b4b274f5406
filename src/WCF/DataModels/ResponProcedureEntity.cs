namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 责任工序实体
    /// </summary>
    public class ResponProcedureEntity
    {
        /// <summary>
        /// 责任工序ID
        /// </summary>
        public int? ResponProcedureID { get; set; }

        /// <summary>
        /// 报损产品ID
        /// </summary>
        public int ScrapProductID { get; set; }

        /// <summary>
        /// 条码
        /// </summary>
        public string BarCode { get; set; }

        /// <summary>
        /// 生产数据ID
        /// </summary>
        public int ProductionDataID { get; set; }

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
        public int? UserID { get; set; }

        /// <summary>
        /// 工号
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// 工号名称
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// 有效标识
        /// </summary>
        public int ValueFlag { get; set; }
    }
}
