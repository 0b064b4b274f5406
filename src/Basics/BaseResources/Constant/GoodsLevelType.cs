namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    public static partial class Constant
    {
        /// <summary>
        /// 产品等级类型（TP_SYS_GoodsLevelType.GoodsLevelTypeID）
        /// </summary>
        public enum GoodsLevelType
        {
            /// <summary>
            /// 合格品
            /// </summary>
            HighGrade = 4,

            /// <summary>
            /// 完成品（合格品）
            /// </summary>
            CompleteProduct = HighGrade,

            /// <summary>
            /// 转为合格品
            /// </summary>
            TransfToNormal = HighGrade,

            /// <summary>
            /// 次品
            /// </summary>
            SemiFinish = 5,

            /// <summary>
            /// 重烧品
            /// </summary>
            DoubleLevelTop = 6
        }
    }
}
