namespace Brisalin.LANLEVO.PRD.Basics.BaseResources
{
    public static partial class Constant
    {
        /// <summary>
        /// 特殊工序修复的重烧标识（IsReFire）
        /// </summary>
        public enum SpecialReFireType
        {
            /// <summary>
            /// 特殊工序修复
            /// </summary>
            REWORK = 6
        }
    }
}
