using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// 半成品登记条码查询条件
    /// </summary>
    public class GetBarCodeEntity
    {
        /// <summary>
        /// 成型线编码
        /// </summary>
        public string GroutingLineCode { get; set; }

        /// <summary>
        /// 成型线模具编码
        /// </summary>
        public string GroutingLineDetailCode { get; set; }

        /// <summary>
        /// 成型工号
        /// </summary>
        public string GroutingUserCode { get; set; }

        /// <summary>
        /// 注浆日期（开始）
        /// </summary>
        public DateTime? GroutingDateS { get; set; }

        /// <summary>
        /// 注浆日期（结束）
        /// </summary>
        public DateTime? GroutingDateE { get; set; }
    }
}
