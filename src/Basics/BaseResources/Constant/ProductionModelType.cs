namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    public static partial class Constant
    {
        /// <summary>
        /// 工序模型类型（TP_PC_Procedure.ModelType）
        /// </summary>
        public static class ProductionModelType
        {
            /// <summary>
            /// 正常工序
            /// </summary>
            public const int PRODUCT = 0;

            /// <summary>
            /// 完工入库
            /// </summary>
            public const int PRODUCT_OFFLINE = -1;

            /// <summary>
            /// 装窑车
            /// </summary>
            public const int KILN_TROLLEY_LOADING = 1;

            /// <summary>
            /// 补窑车
            /// </summary>
            public const int KILN_TROLLEY_SUPPLEMENT = 2;

            /// <summary>
            /// 入窑
            /// </summary>
            public const int KILN_TROLLEY_IN = 3;

            /// <summary>
            /// 出窑
            /// </summary>
            public const int KILN_TROLLEY_OUT = 4;

            /// <summary>
            /// 交坯
            /// </summary>
            public const int DRY_PIECE = 5;

            /// <summary>
            /// 卸窑车
            /// </summary>
            public const int KILN_TROLLEY_UNLOADING = 6;

            /// <summary>
            /// 加料标识
            /// </summary>
            public const int FEEDING_FLAG = 7;

            /// <summary>
            /// 干补
            /// </summary>
            public const int DRY_REPAIR = 8;
        }
    }
}
