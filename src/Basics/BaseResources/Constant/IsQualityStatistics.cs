namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    public static partial class Constant
    {
        /// <summary>
        /// 是否计入质量统计
        /// </summary>
        public enum IsQualityStatistics
        {
            /// <summary>
            /// 计入
            /// </summary>
            Yes = 1
        }
    }
}
