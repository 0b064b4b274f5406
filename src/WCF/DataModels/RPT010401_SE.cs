using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// RPT010401在产品查询条件
    /// </summary>
    public class RPT010401_SE
    {
        /// <summary>
        /// 生产线ID（逗号分隔）
        /// </summary>
        public string ProductionLineIDS { get; set; }

        /// <summary>
        /// 工序ID（逗号分隔）
        /// </summary>
        public string ProcedureIDS { get; set; }

        /// <summary>
        /// 操作时间（开始）
        /// </summary>
        public DateTime? UpdateTimeStart { get; set; }

        /// <summary>
        /// 操作时间（结束）
        /// </summary>
        public DateTime? UpdateTimeEnd { get; set; }

        /// <summary>
        /// 条码
        /// </summary>
        public string Barcode { get; set; }

        /// <summary>
        /// 是否含待审核废品（0：不含）
        /// </summary>
        public int? inscrapflag { get; set; }

        /// <summary>
        /// 是否返工（0：否）
        /// </summary>
        public int? IsReworkFlag { get; set; }
    }
}
