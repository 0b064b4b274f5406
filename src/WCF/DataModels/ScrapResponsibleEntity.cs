namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 报损责任人实体
    /// </summary>
    public class ScrapResponsibleEntity
    {
        /// <summary>
        /// 责任人ID
        /// </summary>
        public int ResponsibleID { get; set; }

        /// <summary>
        /// 条码
        /// </summary>
        public string BarCode { get; set; }

        /// <summary>
        /// 员工ID
        /// </summary>
        public int StaffID { get; set; }

        /// <summary>
        /// 工号ID
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// 工号
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// 工号工种ID
        /// </summary>
        public int UJobsID { get; set; }

        /// <summary>
        /// 员工工种ID
        /// </summary>
        public int SJobsID { get; set; }

        /// <summary>
        /// 员工状态
        /// </summary>
        public int StaffStatus { get; set; }
    }
}
