namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    public static partial class Constant
    {
        /// <summary>
        /// 报废类型（TP_PM_ScrapProduct.ScrapType：0：报损，1：次品，2：半检不合格，3：复检不合格）
        /// </summary>
        public enum ScrapType
        {
            /// <summary>
            /// 报损
            /// </summary>
            Other = 0,

            /// <summary>
            /// 报损（生产相关）
            /// </summary>
            ProductionRelation = Other,

            /// <summary>
            /// 次品
            /// </summary>
            Reject = 1,

            /// <summary>
            /// 次品（残报）
            /// </summary>
            NotInEntry = Reject,

            /// <summary>
            /// 半检不合格
            /// </summary>
            NoPass = 2,

            /// <summary>
            /// 复检不合格
            /// </summary>
            ScrapType_InProduction = 3
        }
    }
}
