using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// FPM0101注浆明细查询条件
    /// </summary>
    public class FPM0101_SE
    {
        public string GroutingLineCode { get; set; }

        public string GroutingLineName { get; set; }

        public int? GMouldTypeID { get; set; }

        public DateTime? GroutingDateBegin { get; set; }

        public DateTime? GroutingDateEnd { get; set; }

        public string GroutingMouldCode { get; set; }

        public string GoodsCode { get; set; }

        public string GoodsName { get; set; }

        public string Remarks { get; set; }

        public string GroutingFlag { get; set; }

        public string ScrapFlag { get; set; }
    }
}
