using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 入检单查询条件
    /// </summary>
    public class InCheckedEntity
    {
        /// <summary>
        /// 入检单号
        /// </summary>
        public string InCheckedNo { get; set; }

        /// <summary>
        /// 入检单名称
        /// </summary>
        public string InCheckedName { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime? BeginDate { get; set; }

        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime? EndDate { get; set; }
    }
}
