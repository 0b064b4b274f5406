namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 半成品检测缺陷实体
    /// </summary>
    public class SemiTestDefectEntity
    {
        /// <summary>
        /// 缺陷ID
        /// </summary>
        public int DefectID { get; set; }

        /// <summary>
        /// 缺陷位置ID
        /// </summary>
        public int? DefectPositionID { get; set; }

        /// <summary>
        /// 缺陷数
        /// </summary>
        public int DefectNum { get; set; }
    }
}
