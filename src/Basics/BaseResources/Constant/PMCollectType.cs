namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    public static partial class Constant
    {
        /// <summary>
        /// 采集方式（TP_PC_Procedure.CollectType）
        /// </summary>
        public static class PMCollectType
        {
            /// <summary>
            /// 条码采集
            /// </summary>
            public const int NORMAL = 1;

            /// <summary>
            /// 单点采集
            /// </summary>
            public const int SINGLEPOINT = 2;
        }
    }
}
