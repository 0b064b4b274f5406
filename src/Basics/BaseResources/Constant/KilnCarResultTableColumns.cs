namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    public static partial class Constant
    {
        /// <summary>
        /// 窑车检查结果表的列（列名取成员名）
        /// </summary>
        public enum KilnCarResultTableColumns
        {
            /// <summary>
            /// 窑车编码
            /// </summary>
            KilnCarCode,

            /// <summary>
            /// 产品编码
            /// </summary>
            GoodsCode,

            /// <summary>
            /// 产品名称
            /// </summary>
            GoodsName,

            /// <summary>
            /// 产品型号
            /// </summary>
            GoodsModel,

            /// <summary>
            /// 标识
            /// </summary>
            Flag,

            /// <summary>
            /// 错误信息
            /// </summary>
            ErrMsg
        }
    }
}
