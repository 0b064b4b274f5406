namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 缺陷责任人实体
    /// </summary>
    public class DefectResponsibleEntity
    {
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
