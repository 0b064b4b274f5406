using System.Collections.Generic;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 半检缺陷实体
    /// </summary>
    public class SemiCheckDefectEntity
    {
        /// <summary>
        /// 半检ID
        /// </summary>
        public int SemiCheckID { get; set; }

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
        /// 备注
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// 缺陷责任人
        /// </summary>
        public List<SemiCheckResponsibleEntity> DefectResponsibles { get; set; }
    }
}
